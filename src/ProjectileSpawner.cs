using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

/// <summary>
/// Creates projectiles (bullets, melee collisions) from their prefabs: the copy is placed at the
/// position (z carries the height for rigidbody projectiles), initialized with the attack data,
/// spawned on the network when the server runs, and told it is spawned. Despawn hands it back to
/// the projectile, which is removed from the network.
/// </summary>
public class ProjectileSpawner<T> where T : ProjectileBase
{
    /// <summary>
    /// The short form (13 values) of the call; isArea is the same flag as isClient below.
    /// </summary>
    public T Spawn(GameObject prefab, Vector3 position, bool isArea, EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower, UnitAvatar owner, long targetTeam, float height, Vector2 ownerOrigin, Vector2 targetPos)
    {
        return Spawn(prefab, position, isClient: isArea, fromType, damageId, damage, staggeringLevel, externalForcePower, owner, targetTeam, height, ownerOrigin, targetPos, null, null);
    }

    /// <summary>
    /// isClient marks a projectile of a player's side, which may be drawn transparent in
    /// multiplayer. ownerOrigin and targetPos are the motion's begin and end. speedAmp is the
    /// projectile's extra range/speed as a fraction (0.25 = 25% further). nonCounterAttackable and
    /// sendReportToServer are accepted as the callers pass them; the projectiles here have no
    /// counter-attack or client-report path, so they change nothing.
    /// </summary>
    public T Spawn(GameObject prefab, Vector3 position, bool isClient, EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower, UnitAvatar owner, long targetTeam,
        float height = 0f, Vector2 ownerOrigin = default, Vector2 targetPos = default, List<CombatBehaviour> sharedTarget = null, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack = null,
        float speedAmp = 0f, EDamageElementalType elementalType = EDamageElementalType.Physical, bool nonCounterAttackable = false, bool sendReportToServer = false)
    {
        if (!prefab)
        {
            Debug.LogWarning($"ProjectileSpawner<{typeof(T).Name}>.Spawn: no prefab");
            return null;
        }

        GameObject obj = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        T projectile = obj.GetComponent<T>();
        if (!projectile)
        {
            Debug.LogWarning($"ProjectileSpawner<{typeof(T).Name}>.Spawn: {prefab.name} has no {typeof(T).Name}");
            UnityEngine.Object.Destroy(obj);
            return null;
        }

        projectile.spawnedPrefabName = prefab.name;
        projectile.Initialize(isClient, fromType, damageId, damage, staggeringLevel, externalForcePower, owner, targetTeam, height, ownerOrigin, targetPos, sharedTarget, onAttack, speedAmp, elementalType);

        if (NetworkServer.active)
        {
            NetworkServer.Spawn(obj);
        }

        projectile.OnSpawn();

        // The speed scale is reset by OnSpawn, so the bonus is applied after it.
        if (speedAmp != 0f && projectile is Bullet bullet)
        {
            bullet.SetSpeedScale(1f + speedAmp);
        }

        projectile.OnSpawnFinalized();
        return projectile;
    }

    public void Despawn(T projectile)
    {
        if (!projectile) return;
        projectile.Despawn();
    }
}
