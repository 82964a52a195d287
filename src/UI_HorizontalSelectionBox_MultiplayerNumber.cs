/*
 * Turns a selection box into a player-count picker. The box gets AllowedMultiplayerMember - 1
 * elements, and index i is shown as i + 2, so the choices run from 2 up to the allowed count.
 * OnEnable resets to index 0 silently and writes 2 directly.
 */
using TMPro;
using UnityEngine;

public class UI_HorizontalSelectionBox_MultiplayerNumber : MonoBehaviour
{

    public TextMeshProUGUI valueText;
    public UI_HorizontalSelectionBox box;

    void OnEnable()
    {
        box.numberOfElements = OptionsBinding.Instance.Options.GetInt("AllowedMultiplayerMember", 4)-1;

        box.OnValueChanged += HandleValueChanged;

        box.ChangeValueWithoutNotify(0);

        valueText.text = 2.ToString();
    }

    void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }

    void HandleValueChanged( int value )
    {
        valueText.text = ( value + 2 ).ToString();
    }
}
