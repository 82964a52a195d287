/*
 * State returned by ICastAnimation's isChannelingMagic callback; Cancel is 0.
 */
using UnityEngine;

public enum EChannelingType
{
    Cancel = 0,
    Channeling,
    Success,
}
