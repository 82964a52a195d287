/*
 * Flashback sequence states; None is 0, the rest follow declaration order.
 */
using UnityEngine;

public enum EFlashbackState
{
    None = 0,
    FlashWait,
    WaitTimer,
    SlotFadeOut,
    SlotFadeIn,

    UIFadeOut,
}
