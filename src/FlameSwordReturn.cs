/*
 * Initialize must be called on the server right after spawning to set the owner and combo effect.
 * Update runs only on the server. Each frame it moves the sword toward the owner's current
 * position and hits around the new spot. hitTargets lasts the whole flight, so a target is cut
 * once however long it stays in range. Losing the owner, arriving or outliving maxLifeTime
 * destroys the sword over the network.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

/// <summary>
/// A flame sword flying back from where it lay to its owner (the FLAMESWORDRETURN charm). On the
/// way it cuts every hostile unit it passes once, for returnDamagePercent of the flame sword
/// damage, and it disappears when it reaches the owner.
/// </summary>
public class FlameSwordReturn : NetworkBehaviour
{
    [Header("Flight")]
    public float speed = 18f;
    public float hitRadius = 0.75f;
    public float arriveDistance = 0.5f;
    public float maxLifeTime = 3f;

    [Header("Damage")]
    public string damageId = "Ability_FlameSwordReturn";
    public float returnDamagePercent = 50f;
    public int staggeringLevel = 25;
    public float externalForcePower = 1f;

    private UnitAvatar avatar;
    private ComboEffect_FlameSword comboEffect;
    private float lifeTime;
    private readonly HashSet<CombatBehaviour> hitTargets = new HashSet<CombatBehaviour>();

    /// <summary>
    /// Shared by every instance; only the first 25 colliders found are checked each frame.
    /// </summary>
    private static readonly Collider2D[] cachedHits = new Collider2D[25];

    [Server]
    public void Initialize(UnitAvatar avatar, ComboEffect_FlameSword comboEffect)
    {
        this.avatar = avatar;
        this.comboEffect = comboEffect;
        lifeTime = 0f;
        hitTargets.Clear();
    }

    [ServerCallback]
    void Update()
    {
        if (!avatar || avatar.IsDead)
        {
            NetworkServer.Destroy(gameObject);
            return;
        }

        lifeTime += Time.deltaTime;

        Vector2 position = transform.position;
        Vector2 toAvatar = (Vector2)avatar.transform.position - position;
        float step = speed * Time.deltaTime;

        Vector2 direction = toAvatar.normalized;
        // When the gap is within one frame's step, the sword lands on the owner instead of
        // overshooting. For example, speed 18 over 0.02 s gives a step of 0.36, so a gap of 0.3
        // ends exactly on the owner.
        Vector2 next = toAvatar.magnitude <= step ? (Vector2)avatar.transform.position : position + direction * step;
        transform.position = next;
        transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngleFromVector(direction));

        HitAround(next, direction);

        // Checked after hitting, so units near the owner are still cut on the arrival frame.
        if (((Vector2)avatar.transform.position - next).magnitude <= arriveDistance || lifeTime >= maxLifeTime)
        {
            NetworkServer.Destroy(gameObject);
        }
    }

    void HitAround(Vector2 position, Vector2 direction)
    {
        if (!comboEffect) return;

        long hostile = avatar.GetHostileFactionLayers(EDamageFromType.None);
        int count = Physics2D.OverlapCircleNonAlloc(position, hitRadius, cachedHits, CombatManager.Topdown1FLayerMask);
        for (int i = 0; i < count; i++)
        {
            Hitbox hitbox = cachedHits[i].transform.GetComponent<Hitbox>();
            if (!hitbox) continue;

            CombatBehaviour target = hitbox.GetCombatBehaviour(0);
            if (!target || target == avatar || hitTargets.Contains(target)) continue;

            UnitAvatar unit = target as UnitAvatar;
            // Dead units and units of non-hostile factions are skipped; targets that are not
            // UnitAvatars go on to the hit.
            if (unit && (unit.IsDead || !CombatManager.ContainsAttackableFaction(hostile, unit.faction))) continue;

            hitTargets.Add(target);

            // For example, a flame sword damage of 40 at the default 50 percent deals 20.
            float damage = comboEffect.GetDamage(false) * returnDamagePercent / 100f;
            DamageInstance damageInstance = DamageInstance.GetDamage(avatar, damageId, target.transform.position, hostile, damage,
                EDamageType.Slice, EDamageFromType.None, direction, staggeringLevel, externalForcePower);
            // The FLAMESWORDFROST custom stat turns the cut to ice instead of fire.
            damageInstance.elementalType = avatar.GetCustomStatUnsafe("FLAMESWORDFROST") > 0 ? EDamageElementalType.Ice : EDamageElementalType.Fire;
            damageInstance.damageObject = gameObject;
            target.ApplyDamage(damageInstance);
        }
    }
}
