using Mirror;
using UnityEngine;

public class TopdownRigidbodyServerPreventPosition : NetworkBehaviour
{
    /// <summary>
    /// These SyncVars carry a server-chosen allowed area to clients.
    /// </summary>
    [SyncVar] public bool isPreventPositionOnServerside;
    [SyncVar] public Vector3 preventAreaBottomLeftOnServerside;
    [SyncVar] public Vector3 preventAreaTopRightOnServerside;

    public void PreventPositionServerAuthority(Vector3 bottomLeft, Vector3 topRight)
    {
        // Only the server changes the area. Calls elsewhere do nothing.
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
