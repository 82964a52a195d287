using Mirror;
using UnityEngine;

/// <summary>
/// The bucket a unit carries while its charm holds it back; it stays above its owner's head.
/// </summary>
public class WaterBucket : NetworkBehaviour
{
    public Vector3 offset = new Vector3(0f, 1.5f, 0f);

    [SyncVar] public UnitAvatar owner;

    public void SetOwner(UnitAvatar avatar)
    {
        owner = avatar;
        LateUpdate();
    }

    private void LateUpdate()
    {
        if (owner)
        {
            transform.position = owner.transform.position + offset;
        }
    }
}
