using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop that offers a few enhancements of the current weapon, rolled on the client
/// (<see cref="localWeaponList"/>); it is spent once an enhancement is taken.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class Anvil : MonoBehaviour
{
    [Header("Choices")]
    public int baseShowCount = 3;

    /// <summary>The enhancements offered, shown by UI_WeaponEnhancementPanel.</summary>
    public List<EnhancementMetadata> localWeaponList = new List<EnhancementMetadata>();

    private void Awake()
    {
        var interactable = GetComponent<Interactable>();
        if (interactable) interactable.OnInteraction += HandleInteraction;
    }

    /// <summary>
    /// E on the anvil: the camera's player rolls the choices (once, until one is taken) and the enhancement panel shows them.
    /// </summary>
    private void HandleInteraction(GameObject actor)
    {
        var player = actor ? actor.GetComponent<PlayerAvatar>() : null;
        if (!player || player != GameCamera.Instance.Observer) return;
        if (localWeaponList.Count == 0) Reroll(player);
        UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>().Open(this);
    }

    /// <summary>
    /// Rolls the offered enhancements again: as many as the base count plus the player's
    /// EXTRAWEAPONCHOICES, drawn without repeats from the current weapon's enabled enhancements,
    /// and shows them in the panel.
    /// </summary>
    public void Reroll(PlayerAvatar player)
    {
        localWeaponList.Clear();
        var controller = player ? player.GetComponent<WeaponControllerSimple>() : null;
        if (!controller || !controller.currentWeapon) return;

        var all = WeaponDatabase.GetWeaponEnhancements(controller.currentWeapon.entityId);
        if (all == null) return;
        var pool = all.FindAll(x => x.enabled && x.enhanced);
        int showCount = baseShowCount + player.GetCustomStatUnsafe("EXTRAWEAPONCHOICES");
        while (pool.Count > 0 && localWeaponList.Count < showCount)
        {
            int idx = Random.Range(0, pool.Count);
            localWeaponList.Add(pool[idx]);
            pool.RemoveAt(idx);
        }

        var panel = UIManager.Instance ? UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>() : null;
        if (panel && panel.IsOpened) panel.UpdateList();
    }

    /// <summary>
    /// An enhancement was taken: the anvil can no longer be used.
    /// </summary>
    public void EnhanceClient()
    {
        localWeaponList.Clear();
        var interactable = GetComponent<Interactable>();
        if (interactable) interactable.enabled = false;
    }
}
