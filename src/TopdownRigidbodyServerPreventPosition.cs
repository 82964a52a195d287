/*
 * Holds one confinement rectangle and its on/off flag as Mirror SyncVars, set on the server and
 * received by clients. Both methods return without change when not running on the server; the
 * reset clears the flag and zeroes both corners.
 */
using Mirror;
using UnityEngine;

public class TopdownRigidbodyServerPreventPosition : NetworkBehaviour
{
    [SyncVar] public bool isPreventPositionOnServerside;
    /// <summary>
    /// Each property marks its own dirty bit (1, 2, 4), so only changed fields are sent.
    /// </summary>
    public bool NetworkisPreventPositionOnServerside { get => isPreventPositionOnServerside; set => GeneratedSyncVarSetter(value, ref isPreventPositionOnServerside, 1uL, null); }
    [SyncVar] public Vector3 preventAreaBottomLeftOnServerside;
    public Vector3 NetworkpreventAreaBottomLeftOnServerside { get => preventAreaBottomLeftOnServerside; set => GeneratedSyncVarSetter(value, ref preventAreaBottomLeftOnServerside, 2uL, null); }
    [SyncVar] public Vector3 preventAreaTopRightOnServerside;
    public Vector3 NetworkpreventAreaTopRightOnServerside { get => preventAreaTopRightOnServerside; set => GeneratedSyncVarSetter(value, ref preventAreaTopRightOnServerside, 4uL, null); }

    public void PreventPositionServerAuthority(Vector3 bottomLeft, Vector3 topRight)
    {
        if (!isServer) return;
        NetworkisPreventPositionOnServerside = true;
        NetworkpreventAreaBottomLeftOnServerside = bottomLeft;
        NetworkpreventAreaTopRightOnServerside = topRight;
    }

    public void ResetPreventPositionServerAuthority()
    {
        if (!isServer) return;
        NetworkisPreventPositionOnServerside = false;
        NetworkpreventAreaBottomLeftOnServerside = default;
        NetworkpreventAreaTopRightOnServerside = default;
    }
}
