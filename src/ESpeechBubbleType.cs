/*
 * Speech bubble styles: Normal at 0, then Tree and Askard.
 */
using UnityEngine;

public enum ESpeechBubbleType
{
    Normal = 0,
    Tree,
    Askard,
}
