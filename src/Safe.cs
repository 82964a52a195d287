using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A chest-like prop holding a <see cref="GridInventory"/> (a merchant's stock or stored items).
/// Safes register themselves so a merchant can find the one standing where it spawns. A safe with
/// an Interactable shows its storage to the player who uses it (E), to take one item or all.
/// </summary>
[RequireComponent(typeof(GridInventory))]
public class Safe : NetworkBehaviour
{
    /// <summary>How far from a position a safe may stand and still be found there.</summary>
    public const float FindDistance = 1f;

    private static readonly List<Safe> safes = new List<Safe>();

    public UnitAI_NewBasic connectedMerchant;

    public GridInventory Inventory { get; private set; }

    private Interactable interactable;

    private void Awake()
    {
        Inventory = GetComponent<GridInventory>();
        interactable = GetComponent<Interactable>();
        if (interactable) interactable.OnInteraction += HandleInteraction;
    }

    private void OnDestroy()
    {
        if (interactable) interactable.OnInteraction -= HandleInteraction;
    }

    private void HandleInteraction(GameObject actor)
    {
        UIManager.Instance.GetElement<UI_InventoryViewer>().Open(this, actor.GetComponent<UnitAvatar>());
    }

    private void OnEnable()
    {
        safes.Add(this);
    }

    private void OnDisable()
    {
        safes.Remove(this);
    }

    /// <summary>
    /// The nearest safe within <see cref="FindDistance"/> of position, or null.
    /// </summary>
    public static Safe Find(Vector3 position)
    {
        Safe found = null;
        float best = FindDistance;
        foreach (var safe in safes)
        {
            if (!safe) continue;
            float distance = Vector2.Distance(safe.transform.position, position);
            if (distance <= best)
            {
                best = distance;
                found = safe;
            }
        }
        return found;
    }

    [Server]
    public void GenerateItemInInventory(ItemMetadata[] items)
    {
        Inventory.AddItems(items);
    }

    [Server]
    public void RequestDecreaseItem(sbyte x, sbyte y, int quantity)
    {
        Inventory.DecreaseItemQuantity(x, y, quantity);
    }
}
