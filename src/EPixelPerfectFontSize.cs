/*
 * Font size presets; Medium is 0 and ExtraSmall 5, so values don't follow size order.
 */
using TMPro;
using UnityEngine;

public enum EPixelPerfectFontSize
{
    Medium,
    Small,
    Large,
    ExtraLarge,
    SuperExtraLarge,
    ExtraSmall,
}
