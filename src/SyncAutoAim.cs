/*
 * Replicates one Vector2 from server to clients as a Mirror SyncVar with no hook and dirty bit 1.
 */
using UnityEngine;
using Mirror;

public class SyncAutoAim : NetworkBehaviour
{
    [SyncVar]
    public Vector2 sync = Vector2.zero;
    public Vector2 Networksync { get => sync; set => GeneratedSyncVarSetter(value, ref sync, 1uL, null); }
}
