/*
 * Makes units that die while carrying this owner's BURN debuff explode. Enabling the effect hooks
 * CreateExplosion onto the owner's kill event, and disabling unhooks it. On a qualifying kill it
 * sweeps a circle around the dead unit and damages every combat behaviour reached through a
 * Hitbox. It then calls the client RPC CreateBurnExplosionFx to show the explosion sprite.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_BurnExplosion : Charm_Basic
{
    /// <summary>
    /// Flat fire damage for each level index. Each target caught in the blast takes the current
    /// level's entry, so index 1 deals 13.
    /// </summary>
    public int[] damageByLevel = new int[] { 10, 13, 16, 19, 22, 25 };
    public float explodeRadius = 1f;
    /// <summary>
    /// Buffer reused for every circle cast. At most 20 colliders are reported per explosion, and
    /// any beyond that take no damage.
    /// </summary>
    private RaycastHit2D[] allocatedHits = new RaycastHit2D[20];
    public string damageId = "Charm_BurnExplosion";

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damage;

        // A single level shows a signed value such as "+13". The all-levels view joins the signed
        // first entry with the unsigned entry at index maxLevel.
        if (!showAllLevel)
            damage = damageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            damage = damageByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + damageByLevel.SafeRandomAccess(maxLevel).ToString();

        return new KeywordValue[]
        {
            new KeywordValue("DAMAGE", damage, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // This must stay paired with the removal in OnDisabledEffect. Otherwise a charm enabled
        // twice would run CreateExplosion twice per kill.
        NetworkAvatar.OnKillUnit += CreateExplosion;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnKillUnit -= CreateExplosion;
    }

    private void CreateExplosion(UnitAvatar avatar, DamageInstance instance)
    {
        // A dead owner triggers no explosions.
        if (NetworkAvatar.IsDead)
            return;

        bool hasBurnDebuff = false;

        // Only a BURN applied by this charm's owner counts. Destroyed entries fail the Unity null
        // check and are skipped.
        foreach (var item in avatar.Debuffs)
        {
            if (item && item.ID.Equals("BURN") && item.NetworkAttacker == NetworkAvatar)
            {
                hasBurnDebuff = true;
                break;
            }
        }

        if (hasBurnDebuff)
        {
            Vector2 pos = avatar.transform.position;
            // Zero direction and zero distance turn the cast into an overlap test at the dead
            // unit's position, on the top-down first-floor layer mask.
            var cnt = Physics2D.CircleCastNonAlloc(pos, explodeRadius, Vector2.zero, allocatedHits, 0, CombatManager.Topdown1FLayerMask);

            for (int i = 0; i < cnt; i++)
            {
                var col = allocatedHits[i].transform.GetComponent<Hitbox>();

                if (!col)
                    continue;

                var behaviour = col.GetCombatBehaviour(0);

                if (!behaviour)
                    continue;

                // Damage is built for each target from the current level's entry and tagged as
                // fire before it is applied.
                var damage = DamageInstance.GetDamage(NetworkAvatar, damageId, pos, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                    damageByLevel.SafeRandomAccess(CurrentLevelToIdx())
                    , EDamageType.Projectile,
                    EDamageFromType.None,
                    Vector2.zero, 0, 0);

                damage.elementalType = EDamageElementalType.Fire;

                behaviour.ApplyDamage(damage);
            }

            if (NetworkAvatar && NetworkAvatar.TryGetComponent(out PlayerSpawner spawner))
            {
                CreateBurnExplosionFx(avatar.transform.position, spawner.currentPlayerIdx);
            }
            else
            {
                CreateBurnExplosionFx(avatar.transform.position, -1);
            }
        }
    }

    #region Server
    #endregion

    #region Client
    #endregion

    #region Command
    #endregion

    #region RPC
    [ClientRpc]
    private void CreateBurnExplosionFx(Vector3 position, int playerIdx)
    {
        if (NetworkAvatar)
            SpriteFx.Pool.Spawn(explosionFxPrefab, position, NetworkAvatar.gameObject);
        else
            SpriteFx.Pool.Spawn(explosionFxPrefab, position, null);
    }
    #endregion

    public GameObject explosionFxPrefab;
}
