/*
 * Holds a costume's face sprite, hitbox, scale, collider radius and rendering references, and
 * destroys its objects on unequip.
 */
using UnityEngine;

public class PlayerAvatarCostume : MonoBehaviour
{
    [Header("Metadata")]
    public Sprite miniFaceChip;

    [Header("Physics")]
    public Hitbox hitbox;
    public float bodyScale = 1f;
    public float movementColliderRadius = 0.25f;

    [Header("Rendering")]
    public Transform waterReflectionObject;
    public SpriteRenderer stencilSolid;
    public GameObject moveFxPrefab;

    public void Equip(PlayerAvatar avatar, bool isServer)
    {
    }

    public void Unequip(bool isServer)
    {
        // Destroys the reflection object by its own reference, then this component's GameObject;
        // Unity runs both at frame end.
        Destroy(waterReflectionObject.gameObject);
        Destroy(gameObject);
    }
}
