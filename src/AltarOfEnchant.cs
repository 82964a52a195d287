using UnityEngine;

/// <summary>
/// A prop that lets the inventory panel raise the enchant level of charms a limited number of times.
/// </summary>
public class AltarOfEnchant : MonoBehaviour
{
    [Header("Uses")]
    public int useCount = 1;

    public int RemainingUses { get; private set; }

    private void Awake()
    {
        RemainingUses = useCount;
    }

    /// <summary>
    /// Spends one use; true when the altar is used up (the panel then leaves the enchant mode).
    /// </summary>
    public bool Use()
    {
        if (RemainingUses > 0) RemainingUses--;
        if (RemainingUses > 0) return false;

        var interactable = GetComponent<Interactable>();
        if (interactable) interactable.enabled = false;
        return true;
    }
}
