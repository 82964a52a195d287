/*
 * Tracks which room a prop belongs to and whether it is active. Activate and Deactivate toggle the
 * GameObject and the flag, then fire the matching callback. Room membership is set separately
 * through EnterRoom and LeaveRoom.
 */
using System;
using UnityEngine;

#pragma warning disable 649

public class ProceduralRoomProp : MonoBehaviour
{
    public Action onActivated;
    public Action onDeactivated;

    public TileBasedRoomInstance Room { get; private set; }
    public bool IsActivated { get; private set; }

    // Methods ===============================================================
    public void EnterRoom(TileBasedRoomInstance room)
    {
        Room = room;
    }
    public void LeaveRoom()
    {
        Room = null;
    }
    public void Activate()
    {
        gameObject.SetActive(true);
        IsActivated = true;
        onActivated?.Invoke();
    }
    public void Deactivate()
    {
        gameObject.SetActive(false);
        IsActivated = false;
        onDeactivated?.Invoke();
    }
    // =======================================================================
}
