/*
 * Sign display styles: Normal at 0, or PlayerHouse.
 */
using UnityEngine;

public enum ESignDisplayType
{
    Normal = 0,
    PlayerHouse,
}
