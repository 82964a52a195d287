using UnityEngine;

/// <summary>
/// A prop that lets the inventory panel raise the enchant level of charms a limited number of times.
/// E at the altar opens the character panel bound to it, in the enchant mode.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class AltarOfEnchant : MonoBehaviour
{
    [Header("Uses")]
    public int useCount = 1;

    public int RemainingUses { get; private set; }

    private Interactable interactable;

    private void Awake()
    {
        RemainingUses = useCount;
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    private void HandleInteraction(GameObject actor)
    {
        var panel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
        if (!panel.IsOpened)
            panel.Open();
        panel.EnchantBinding = this;
        panel.SetInventoryMode(UI_CharacterStatusPanel.EInventoryMode.Enchant);
    }

    /// <summary>
    /// Spends one use; true when the altar is used up (the panel then leaves the enchant mode).
    /// </summary>
    public bool Use()
    {
        if (RemainingUses > 0) RemainingUses--;
        if (RemainingUses > 0) return false;

        interactable.enabled = false;
        return true;
    }
}
