/*
 * An attribute element that holds a button and passes stat updates straight to the base element.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StatIncreaseButton : UI_MainAttributeElement
{
    public Button button;

    public override void OnStatUpdated()
    {
        base.OnStatUpdated();
    }

    public void OnClick()
    {
    }
}
