using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The visible parts of one weapon model: its sprite, the stencil copy drawn behind walls, the
/// blade add-on sprite, and the areas that effects attach to (blade and hilt).
/// </summary>
public class NewWeaponBody : MonoBehaviour
{
    [Header("Renderers")]
    public SortingGroup sortingGroup;
    public SpriteRenderer weaponSpriteRenderer;
    public SpriteRenderer weaponStencilRenderer;
    public SpriteRenderer bladeAddOnRenderer;

    [Header("Areas")]
    public BoxCollider2D bladeArea;
    public Transform hiltArea;
}
