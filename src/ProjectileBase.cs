/*
 * Defines the base for networked projectiles: subclasses supply setup, spawn and despawn hooks and
 * a hit counter. Despawning runs the subclass's OnDespawn cleanup before the server destroys the
 * object across the network. The non-serialized modifier fields are set at runtime, and subclasses
 * such as the blade zone fold them into each hit's damage.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public abstract class ProjectileBase : NetworkBehaviour
{
	public abstract void OnSpawn();

	public abstract void OnDespawn();

	public abstract int HitCount { get; }

	public abstract void Initialize(bool canBeTransparentOnMultiplayer, EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower, UnitAvatar owner, long targetTeam, float height, Vector2 motionDataBegin, Vector2 motionDataEnd, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus = 0f, EDamageElementalType elementalType = EDamageElementalType.Physical);

	public virtual void Despawn()
	{
		OnDespawn();
        // OnDespawn runs first, so subclass state is reset before the networked object is
        // destroyed.
        NetworkServer.Destroy(gameObject);
	}

	public abstract void DestroySelf(bool forceDestroy);

	public void DestroySelf()
	{
		DestroySelf(false);
	}

	[NonSerialized]
	public float additionalCriticalChancePercent;

	[NonSerialized]
	public int additionalCriticalDamageRate;

	[NonSerialized]
	public float additionalDamagePercent;

	public string spawnedPrefabName = "___";

	public bool showSwingFx = true;

	[NonSerialized]
	public float swingMultiplier = 1f;

	[NonSerialized]
	public int ignoreDefense;

	[NonSerialized]
	public bool useChaosDamageColor;

	[NonSerialized]
	public Color chaosDamageColor = Color.white;

	public string swingId = "";

	public virtual void OnSpawnFinalized() { }
}
