/*
 * Panel whose Agree and Decline buttons store the data collection choice through OptionsBinding
 * and then close the panel.
 */
using UnityEngine;

public class UI_DataAgreementPanel : UIBase
{
    public override void OnOpened()
    {
        base.OnOpened();
    }

    public override void OnClosed()
    {
        base.OnClosed();
    }

    public void Agree()
    {
        OptionsBinding.Instance.ChangeDataCollectionAgreementState(true);
        Close();
    }

    public void Decline()
    {
        OptionsBinding.Instance.ChangeDataCollectionAgreementState(false);
        Close();
    }
}
