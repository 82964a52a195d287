/*
 * Hidden room tile state: None at 0, or Show.
 */
using UnityEngine;


public enum EHiddenRoomTileType
{
    None = 0,
    Show,
}
