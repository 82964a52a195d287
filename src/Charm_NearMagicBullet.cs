/*
 * Adds extra bullets to attacks made with magic from charms in the same inventory column, up to
 * five rows above or below this one. SearchMagic gathers those Charm_Magic charms into
 * connectedCharms and subscribes to their OnCreateMagic event. Each skill they create then gets a
 * projectile hook, each Bullet from that skill gets an attack hook, and every hit spawns one
 * homing bullet per linked charm. ClearMagic unsubscribes and empties the shared list, and a
 * refresh clears before it searches so that no handler is attached twice.
 */
using static Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Charm_NearMagicBullet : Charm_Basic
{

    #region Instances
    public string damageId = "Charm_NearMagicBullet";
    /// <summary>
    /// Bonus damage percent for each level, read through SafeRandomAccess with the level index. At
    /// index 2, a fire damage stat of 50 gives each spawned bullet 50 × 30 / 100 = 15.
    /// </summary>
    public int[] damagePercentByLevel = new int[] { 20, 25, 30, 40 };

    public GameObject bulletPrefab;
    /// <summary>
    /// SearchMagic fills this list and ClearMagic empties it. AddBulletAttackCallback reads it on
    /// every hit, so the charms held here decide how many extra bullets fire and which elements
    /// they use.
    /// </summary>
    private List<Charm_Magic> connectedCharms = new List<Charm_Magic>();
    #endregion

    public Sprite magicCharmIconSprite;
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();

        ClearMagic();
        SearchMagic();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        ClearMagic();
    }

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percent;
        if (showAllLevel == false)
        {
            // The "+0;-#" format signs both sections, so 25 is shown as "+25" and 0 as "+0".
            percent = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        }
        else
        {
            // Joins the first entry and the maxLevel entry with an arrow to show the range across
            // all levels.
            percent = damagePercentByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel);
        }

        return new KeywordValue[] {
            new KeywordValue("DAMAGE", percent + "%", GetPositiveColor(virtualLevelOffset))
        };
    }

    private void SearchMagic()
    {
        // Refresh calls this even while the effect is off. Returning here leaves the list empty
        // with nothing subscribed.
        if (IsEffectEnabled == false)
            return;
        // Search Magic.
        for (int i = -5; i <= 5; i++)
        {
            // Looks at rows -5 through 5 in this item's column, which is eleven cells including
            // its own.
            NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(Item.XIdx, Item.YIdx + i));
            if (newItemOwnInstance != null)
            {
                Charm_Magic charm_Magic = newItemOwnInstance.Charm as Charm_Magic;
                if (charm_Magic != null)
                {
                    connectedCharms.Add(charm_Magic);
                }
            }
        }

        foreach (Charm_Magic charm in connectedCharms)
        {
            // The Unity object test skips charms whose objects have been destroyed.
            if(charm)
                charm.OnCreateMagic += AddCallback;
        }

        Debug.Log($"Near Magic Bullet : Charm 연결 : {connectedCharms.Count}");

        // Pings this item's cell after the links are rebuilt.
        Inventory.UpdatePing(Item.Position);
    }
    /// <summary>
    /// This must run before any new search. It detaches the handler from every linked charm so that
    /// a later SearchMagic does not subscribe it a second time.
    /// </summary>
    private void ClearMagic()
    {
        foreach (Charm_Magic charm in connectedCharms)
        {
            if (charm)
                charm.OnCreateMagic -= AddCallback;
        }

        connectedCharms.Clear();
    }
    /// <summary>
    /// Runs when a linked charm creates magic and hooks the new skill so that its projectiles can
    /// be tracked.
    /// </summary>
    private void AddCallback(IMagicCharm charm, ActiveSkill skill)
    {
        skill.OnCreateProjectile += AddBulletCallback;
    }
    private void AddBulletCallback(ProjectileBase pbase)
    {
        // Only Bullet projectiles get the attack hook, so other projectile types produce no extra
        // bullets.
        if(pbase is Bullet bullet)
        {
            bullet.AddAttackEvent(AddBulletAttackCallback);
        }
    }
    private void AddBulletAttackCallback(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase pbase)
    {
        if (NetworkAvatar.IsDead)
            return;

        // Spawns one bullet per linked charm on each hit, so three linked charms give three
        // bullets.
        foreach (Charm_Magic charm in connectedCharms)
        {
            if (charm)
            {
                EDamageElementalType damageElementalType;
                float damage;
                if (charm.ContainedMagic)
                {
                    // The contained magic's major class picks the element and the matching damage
                    // stat, which is then scaled by this charm's level percent. Any other class
                    // falls back to physical damage.
                    switch (charm.ContainedMagic.GetMajorClass())
                    {
                        case EMagicClass.Fire:
                            damageElementalType = EDamageElementalType.Fire;
                            damage = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage)
                                * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100;
                            break;
                        case EMagicClass.Water:
                            damageElementalType = EDamageElementalType.Ice;
                            damage = NetworkAvatar.GetCustomStat(ECustomStat.IceDamage)
                                * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100;
                            break;
                        case EMagicClass.Air:
                            damageElementalType = EDamageElementalType.Lightning;
                            damage = NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage)
                                * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100;
                            break;
                        default:
                            damageElementalType = EDamageElementalType.Physical;
                            damage = NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage)
                                * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100;
                            break;
                    }
                }
                else
                {
                    damageElementalType = EDamageElementalType.Physical;
                    // A linked charm with no magic inside still fires, with a flat physical damage
                    // of 1.
                    damage = 1;
                }

                // A random point within 3 units of the avatar, used as the fake target the bullet
                // heads toward first.
                Vector3 fireTarget = NetworkAvatar.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 3f);
                // Fires from the avatar toward the hit unit's position. The cast gives null for
                // other move modules, and the null-conditional call below allows for that.
                var bullet = Bullet.Pool.Spawn(bulletPrefab, NetworkAvatar.transform.position, true, EDamageFromType.None, damageId, damage, 0, 0, NetworkAvatar,
                    NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), 0.45f,
                    NetworkAvatar.transform.position, behaviour.transform.position, null, null, 0, damageElementalType).MoveModule as BulletMoveModule_FireworkHoming;
                bullet?.TurnOnFakeTarget(fireTarget);
            }
        }
    }
}
