using Mirror;
using UnityEngine;

/// <summary>
/// A unit's dark cloud companion object. It hovers over its owner and, like the other elemental
/// objects, survives the clean-up between floors.
/// </summary>
public class UnitElemental_DarkCloud : NetworkBehaviour
{
    [SyncVar] public UnitAvatar owner;
    public Vector3 offset = new Vector3(0f, 1.5f, 0f);

    public UnitAvatar Networkowner { get => owner; set => owner = value; }

    private void LateUpdate()
    {
        if (owner)
        {
            transform.position = owner.transform.position + offset;
        }
    }
}
