/*
 * Spawns a networked ally unit near the owner when this fire data fires, instead of a projectile.
 * It first counts the owner's followers that share the prefab's unit id and kills one if the limit
 * is reached. It then tries up to 100 random spots for one that is clear of blocking colliders,
 * spawns the prefab there under the owner's connection, and ties it to the owner's faction and
 * leadership with an attack value taken from the fire parameters.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Weapon Fire Data", menuName = "Weapon Fire Data (Summon)")]
public class NewWeaponFireData_Summon : NewWeaponFireData
{
    [Header("Summon Resource")]
    public GameObject summonPrefab;

    public string followerDamageId = "WeaponAction_SummonCrystal";
    public int summonLimit = 3;

    /// <summary>
    /// Static, so every instance shares it; only the returned hit counts are read, so the contents
    /// are scratch.
    /// </summary>
    private static RaycastHit2D[] hits = new RaycastHit2D[10];

    protected override void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId, bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo, float height, List<CombatBehaviour> sharedTarget, System.Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus, EDamageElementalType elementalType, System.Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier)
    {
        // Counting summoned unit.
        UnitAvatar previewAvt = summonPrefab.GetComponent<UnitAvatar>();
        string unitId = previewAvt.unitID;
        // An empty id on the prefab or on a follower maps to the same placeholder, so id-less
        // units are counted together.
        if (previewAvt.unitID == "")
            unitId = "(UNIDENTIFIED)";
        int summonedCount = 0;
        UnitAvatar longestBeingSummoned = null;

        foreach (var summoned in owner.followers)
        {
            if (!summoned) continue;
            if ((summoned.unitID == "" ? "(UNIDENTIFIED)" : summoned.unitID) != unitId) continue;
            // Keeps the first matching follower in list order. At the limit that one is killed,
            // e.g. with limit 3 and three crystals out, the first dies before the fourth spawns.
            if (longestBeingSummoned == null) longestBeingSummoned = summoned;
            summonedCount++;
        }

        if (summonedCount >= summonLimit && longestBeingSummoned != null) {
            Debug.LogWarning($"Summon limit reached for {owner.Name} : {summonedCount}/{summonLimit}");
            longestBeingSummoned.ForceDie();
        }

        // Find position that has no collider
        int tryCount = 100;
        var pos = owner.transform.position;
        float summonSize = 0f;
        if (summonPrefab.TryGetComponent(out TopdownActorRenderingMetadata metadata)) {
            summonSize = metadata.size.x;
        }
        do {
            Vector2 randomPosition = Random.insideUnitCircle;
            // The normalized direction puts the candidate 0.5 to 2 units from the owner.
            pos = owner.transform.position + (Vector3) randomPosition.normalized * Random.Range(0.5f, 2f);
            
            Vector2 directionToNewPos = pos - owner.transform.position;
            // The ray runs past the candidate by three quarters of the summon's width, so a wall
            // between owner and spot rejects it; the circle cast checks blockers at the spot
            // itself, with radius 0 when no metadata was found.
            int hitToNew = Physics2D.RaycastNonAlloc(owner.transform.position, directionToNewPos.normalized, hits, directionToNewPos.magnitude + (summonSize * 0.75f), CombatManager.BlockCharacterLayerMask);
            int hitAtNew = Physics2D.CircleCastNonAlloc(pos, summonSize * 0.75f, Vector2.zero, hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask);

            if (hitToNew == 0 && hitAtNew == 0) break;

            tryCount--;
            // After 100 failed tries the summon falls back to the owner's own position and the
            // loop ends.
            if (tryCount <= 0) pos = owner.transform.position;
        } while(tryCount > 0);

        var newSummon = Instantiate(summonPrefab, pos, Quaternion.identity, owner.transform.parent);
        NetworkServer.Spawn(newSummon, owner.gameObject);
        var corpseRemover = newSummon.AddComponent<UnitAddon_CorpseRemover>();
        
        var ai = newSummon.GetComponent<UnitAI_NewBasic>();
        ai.Avatar.ChangeFaction(owner.faction);
        ai.Avatar.SetLeader(owner, true);
        ai.Avatar.followerDamageId = followerDamageId;
        System.Action<CombatBehaviour, DamageInstance, ProjectileBase> atkCallback = onAttack;
        // Kills made by the summon are reported through the caller's attack callback with a null
        // projectile.
        ai.Avatar.OnKillUnit += (unit, a) => { atkCallback?.Invoke(unit, a, null); };

        float damageDealt = damage * damageMultiplier * finalDamageMultiplier;
        // Truncated to int, e.g. damage 10, damageMultiplier 1.5 and finalDamageMultiplier 1.2
        // give 18.
        ai.Avatar.Networkattack = (int) damageDealt;
    }

    public override void DrawGizmos(Vector3 position)
    {
        Gizmos.DrawWireSphere(position, 0.2f);
    }
}
