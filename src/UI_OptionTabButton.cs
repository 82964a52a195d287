/*
 * The tab image is shown only while this tab is not activated.
 */
using UnityEngine;

public class UI_OptionTabButton :  UI_TabButton
{    
    public override void UpdateSprite()
    {
        butttonImage.enabled = !IsActivated;
    }
}
