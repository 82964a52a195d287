/*
 * Room purposes from Entrance at 0 to Corridor at 6.
 */
using UnityEngine;

public enum ERoomPurpose
{
    Entrance = 0,
    Exit,
    Combat,
    Essential,
    Event,
    Hidden, 
    Corridor,
}
