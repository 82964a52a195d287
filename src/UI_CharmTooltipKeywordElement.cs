/*
 * Displays one tooltip keyword by writing its name and effect into two text fields.
 */
using UnityEngine;
using TMPro;

public class UI_CharmTooltipKeywordElement : MonoBehaviour
{
    public TextMeshProUGUI keywordNameText;
    public TextMeshProUGUI keywordEffectText;

    public void Initialize(string name, string effect)
    {
        keywordNameText.text = name;
        keywordEffectText.text = effect;
    }
}
