using TMPro;
using UnityEngine;

/// <summary>
/// A main attribute of the local player in the stats panel: shows the value of its custom stat,
/// read again each time it is shown or the stats are updated.
/// </summary>
public class UI_MainAttributeElement : MonoBehaviour
{
    /// <summary>
    /// Id of the custom stat shown (e.g. "LUCK").
    /// </summary>
    public string statId = "";

    public TextMeshProUGUI valueText;

    protected virtual void OnEnable()
    {
        OnStatUpdated();
    }

    public virtual void OnStatUpdated()
    {
        GameObject player = UIManager.Instance ? UIManager.Instance.ConnectedPlayerObject : null;
        UnitAvatar avatar = player ? player.GetComponent<UnitAvatar>() : null;

        if (valueText && avatar && !string.IsNullOrEmpty(statId))
            valueText.text = avatar.GetCustomStatUnsafe(statId).ToString();
    }
}
