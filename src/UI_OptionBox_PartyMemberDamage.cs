/*
 * Binds a two-entry selection box to the boolean option "PartyMemberDamage": index 0 means false
 * and index 1 means true. OnEnable loads the option (false if absent) without firing the handler,
 * and each change updates the label and stores the flag. valueDescriptions needs at least two
 * entries.
 */
using UnityEngine;

public class UI_OptionBox_PartyMemberDamage : MonoBehaviour
{
    public LocalizedString[] valueDescriptions = new LocalizedString[0];
    public UI_LocalizationStringText valueText;
    public UI_HorizontalSelectionBox box;

    private void OnEnable()
    {
        box.OnValueChanged += HandleValueChanged;

        var value = OptionsBinding.Instance.Options.GetBool("PartyMemberDamage", false);
        box.ChangeValueWithoutNotify(value ? 1 : 0);
        valueText.UpdateKey(valueDescriptions[value ? 1 : 0].key);
    }
   
    private void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }

    private void HandleValueChanged(int idx)
    {
        valueText.UpdateKey(valueDescriptions[idx].key);

        // Any index other than 1 stores false.
        OptionsBinding.Instance.Options.SetBool("PartyMemberDamage", idx == 1 ? true : false);
    }
}
