/*
 * Shows the localized description for a selection box's current index. valueDescriptions is
 * indexed directly, so it needs an entry for every index. OnEnable applies defaultValue silently
 * and sets the text itself, since no event fires.
 */
using TMPro;
using UnityEngine;


public class UI_HorizontalSelectionBox_Text : MonoBehaviour
{
    public LocalizedString[] valueDescriptions = new LocalizedString[0];
    public UI_LocalizationStringText valueText;
    public UI_HorizontalSelectionBox box;
    public int defaultValue;

    void OnEnable()
    {
        box.OnValueChanged += HandleValueChanged;

        box.ChangeValueWithoutNotify(defaultValue);
        valueText.UpdateKey(valueDescriptions[defaultValue].key);
    }

    void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }

    void HandleValueChanged(int idx )
    {
        valueText.UpdateKey(valueDescriptions[idx].key);
    }
}
