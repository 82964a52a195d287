/*
 * Saves the owner once from a lethal hit. When server-side damage leaves hp at zero or below, it
 * announces the save, heals by healPercent percent and starts revive invulnerability. It then
 * turns the charm into a temporary level bonus and removes the charm from the inventory.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_Chintamani : Charm_Basic
{
    public int healPercent = 50;
    public int addLevel = 3;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new KeywordValue[]
        {
            new KeywordValue("PERCENT", healPercent.ToString() + "%", GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("LV", addLevel.ToString("+0;-#"), GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnDamagedServerside += Avatar_OnDamagedServerside;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnDamagedServerside -= Avatar_OnDamagedServerside;
    }

    private void Avatar_OnDamagedServerside(DamageInstance damage)
    {
        if (NetworkAvatar.hp <= 0)
        {
            if (DungeonManager.Instance)
            {
                DungeonManager.Instance.RpcBroadcastChintamani(NetworkAvatar);
            }

            // Sets hp to exactly 0 before the percentage heal, so any overkill below zero is
            // discarded first.
            NetworkAvatar.Networkhp = 0;
            NetworkAvatar.HealPercent(healPercent, true);
            NetworkAvatar.StartReviveInvulnerable();

            using (new GridInventory.Permission(Inventory))
            {
                // The temporary level is added at the charm's own slot before the item there is
                // force-removed. The Permission scope wraps both inventory changes.
                Inventory.AddDungeonTempLevel(new ItemPosition(xIdx, yIdx), addLevel);
                Inventory.ForceRemoveItem(xIdx, yIdx);
            }
        }
    }
}
