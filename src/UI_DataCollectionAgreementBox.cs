/*
 * Binds a two-value selection box to the data collection option. On enable it reads the saved flag
 * and shows 1 for agree or 0 for decline without firing the change event. Each later change
 * updates the description and saves the choice.
 */
using TMPro;
using UnityEngine;

public class UI_DataCollectionAgreementBox : MonoBehaviour
{
    public UI_LocalizationStringText valueText;

    public LocalizedString[] valueDescriptions = new LocalizedString[0];

    public UI_HorizontalSelectionBox box;

    private void OnEnable()
    {
        box.OnValueChanged += HandleValueChanged;
        bool isAgree = OptionsBinding.Instance.Options.GetBool("DataCollectionAgreement", false);
        box.ChangeValueWithoutNotify(isAgree ? 1 : 0);
        // valueDescriptions needs at least two entries, indexed by the box value.
        valueText.UpdateKey(valueDescriptions[isAgree ? 1 : 0].key);
    }

    private void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }   

    private void HandleValueChanged(int idx)
    {
        valueText.UpdateKey(valueDescriptions[idx].key);
        OptionsBinding.Instance.ChangeDataCollectionAgreementState(idx == 1 ? true : false);
    }
}
