/*
 * Binds a horizontal selection box to the device option "LimitFPS". OnEnable subscribes, reads the
 * option (0 if absent), and uses that number both as the box index and as the index into
 * valueDescriptions, without firing the handler. OnDisable unsubscribes.
 */
using UnityEngine;

public class UI_OptionBox_LimitFPS : MonoBehaviour
{
    public int[] valueLimits = new int[0];
    public LocalizedString[] valueDescriptions = new LocalizedString[0];
    public UI_LocalizationStringText valueText;
    public UI_HorizontalSelectionBox box;

    private void OnEnable()
    {
        box.OnValueChanged += HandleValueChanged;

        var value = OptionsBinding.Instance.DeviceOptions.GetInt("LimitFPS", 0);
        box.ChangeValueWithoutNotify(value);
        valueText.UpdateKey(valueDescriptions[value].key);
    }
   
    private void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }

    private void HandleValueChanged(int idx)
    {
        valueText.UpdateKey(valueDescriptions[idx].key);

        // The value stored is the valueLimits entry at the selected index, so valueLimits and
        // valueDescriptions must be parallel arrays covering every index the box can produce.
        OptionsBinding.Instance.DeviceOptions["LimitFPS"] = valueLimits[idx];
    }
}
