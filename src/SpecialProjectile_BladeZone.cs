/*
 * Runs a stationary damage zone around a point. On the server, a timer drives a counted number of
 * ticks. Each tick circle-casts around the zone and damages each combat target found at most once,
 * with damage growing per tick, until the count runs out and the zone despawns. Initialize sets
 * owner, damage and position and adds ticks from the owner's attack speed; OnSpawn resets per-life
 * state. On clients, two timers spawn pooled spin and slash effects scaled by the synced range
 * bonus, and each successful hit triggers an RPC that plays a slash-hit effect and an impact
 * sound.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpecialProjectile_BladeZone : ProjectileBase
{
	private int hitCount;

	public float damage;

	[SyncVar]
	public UnitAvatar owner;
	public UnitAvatar Networkowner { get => owner; set => owner = value; }

	public long targetTeam;

	public EDamageFromType fromType;

	public float height;

	[SyncVar]
	public float rangeBonus;
	/// <summary>
	/// Setting through this property marks sync dirty bit 2 so Mirror sends the value to clients,
	/// which scale the effects with it.
	/// </summary>
	public float NetworkrangeBonus { get => rangeBonus; set => GeneratedSyncVarSetter(value, ref rangeBonus, 2uL, null); }

	public EDamageElementalType elementalType;

	private Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;

	private List<CombatBehaviour> sharedTarget;

	/// <summary>
	/// Server ticks since OnSpawn; each one raises later hits by addDamagePercentPerAttack percent.
	/// </summary>
	private int attackedCount;

	[Header("Blade Zone FX")]
	public GameObject bladeZoneFxPrefab;

	public GameObject bladeZoneFxSlashPrefab;

	private float bladeZoneFxSlashAngle;

	[Header("Hit Feedback")]
	public GameObject bladeZoneFxSlashHitPrefab;

	public EventReference attackSucceededSoundEvent;

	public override int HitCount => hitCount;

	private void Start()
	{
		bladeZoneFxSpawnTimer.Ratio = 1f;
		bladeZoneFxSlashSpawnTimer.Ratio = 1f;
		// A random starting angle makes each zone's slash pattern begin at a different point.
		bladeZoneFxSlashAngle = Random.Range(0f, 360f);
	}

	private void Update()
	{
		// A host is both server and client, so it runs the damage tick and the effects.
		if (isServer)
		{
			OnUpdateServer();
		}
		 
		if (isClient && bladeZoneFxSpawnTimer.Update(Time.deltaTime) && (bool)bladeZoneFxPrefab)
		{
			Vector3 position = base.transform.position;
			SpriteFx spriteFx = SpriteFx.Pool.Spawn(bladeZoneFxPrefab, position);
			Vector3 angle = new Vector3(Random.Range(-45f, 45f), Random.Range(-45f, 45f), Random.Range(0f, 360f));
			spriteFx.SetRotation(angle);
			// Grows with the range bonus, e.g. rangeBonus 0.5 gives scale 1.5 in x and y.
			Vector3 size = new Vector3(1f + 1f * rangeBonus, 1f + 1f * rangeBonus, 1f);
			spriteFx.SetScale(size);
			// Stays -1 when neither the owner nor its leader is a listed multiplayer player;
			// otherwise 1 if that player is locally owned and 0 if not.
			int transparenyMultiplayer = -1;
			foreach (PlayerSpawner multiplayerPlayer in PlayerSpawner.MultiplayerList)
			{
				if (!multiplayerPlayer) continue;

				if (Networkowner.gameObject == multiplayerPlayer.gameObject || (Networkowner.NetworkLeader && Networkowner.NetworkLeader.gameObject == multiplayerPlayer.gameObject)) {
					transparenyMultiplayer = multiplayerPlayer.isOwned ? 1 : 0;
					break;
				}
			}
			spriteFx.SetTransparentOnMultiplayer(true, transparenyMultiplayer);

			bladeZoneFxSpawnTimer.Ratio = Random.Range(0f, bladeZoneFxOnCycleRandomRatio);
		}

		if (isClient && bladeZoneFxSlashSpawnTimer.Update(Time.deltaTime) && (bool)bladeZoneFxSlashPrefab)
		{
			CreateSlashFx();
		}
	}

	private void CreateSlashFx()
	{
		Vector3 position = base.transform.position;
        // Within 20 degrees of the base angle, at a distance from the minimum to radius minus the
        // offset (1 to 2 units with defaults); the range bonus does not widen this.
        Vector3 randomPosition = position + BratavexUtility.GetVector3FromAngle(bladeZoneFxSlashAngle + Random.Range(-20f, 20f)) * Random.Range(bladeZoneFxSlashSpawnRadiusMin, radius - bladeZoneFxSlashSpawnRadiusOffset);
        var vfx = SpriteFx.Pool.Spawn(bladeZoneFxSlashPrefab, randomPosition);
		float angleFromTargetPosition = BratavexUtility.GetAngleFromVector((Vector2) (randomPosition - position));
		vfx.SetRotation(new Vector3(0f, 0f, angleFromTargetPosition + Random.Range(-50f, 50f)));
		bladeZoneFxSlashSpawnTimer.Ratio = Random.Range(0f, bladeZoneFxSlashOnCycleRandomRatio);
		int transparenyMultiplayer = -1;
		foreach (PlayerSpawner multiplayerPlayer in PlayerSpawner.MultiplayerList)
		{
			if (!multiplayerPlayer) continue;

			if (Networkowner.gameObject == multiplayerPlayer.gameObject || (Networkowner.NetworkLeader && Networkowner.NetworkLeader.gameObject == multiplayerPlayer.gameObject)) {
				transparenyMultiplayer = multiplayerPlayer.isOwned ? 1 : 0;
				break;
			}
		}
		vfx.SetTransparentOnMultiplayer(true, transparenyMultiplayer);

        // Stepping 144 degrees visits 0, 144, 288, 72 and 216 before repeating, so consecutive
        // slashes land far apart.
        bladeZoneFxSlashAngle += 144f;
		if (bladeZoneFxSlashAngle >= 360f) {
			bladeZoneFxSlashAngle = bladeZoneFxSlashAngle - 360f;
		}
	}

	protected virtual void OnUpdateServer()
	{
		if (bladeZoneAttackTimer.Update(Time.deltaTime))
		{
			// Checked before decrementing, so a count of N gives N damage ticks and the zone
			// despawns on the next timer tick.
			if (bladeZoneAttackCount <= 0)
			{
				Despawn();
				return;
			}
			// Clearing each tick lets a target be hit again on the next tick, while within one
			// tick a target reached through several colliders is damaged once.
			attackedInSwing.Clear();
			bladeZoneAttackCount--;
			if ((bool)Networkowner) {
                int num = CheckCollision(hits);
                for (int i = 0; i < num; i++)
                {
                    if (!(hits[i].transform == null) && !(Networkowner.transform == hits[i].transform))
                    {
                        Attack(0, hits[i].point, hits[i].transform);
                    }
                }
            }
			// Incremented after the attacks, so the first tick gets no growth bonus.
			attackedCount++;
		}
	}

	protected readonly RaycastHit2D[] hits = new RaycastHit2D[30];

	protected virtual bool Attack(int type, Vector3 hitPoint, Transform hitTransform)
	{
		bool result = false;
		Vector3 vector = hitTransform.position - base.transform.position;
		bool flag = false;
		Hitbox component = hitTransform.GetComponent<Hitbox>();
		CombatBehaviour combatBehaviour = ((component != null) ? component.GetCombatBehaviour(0) : null);
		// Targets already in the caller's sharedTarget list are skipped and new ones are added, so
		// a target in it is hit once for as long as that list is kept.
		if ((bool)combatBehaviour && !attackedInSwing.Contains(combatBehaviour) && (sharedTarget == null || !sharedTarget.Contains(combatBehaviour)))
		{
			attackedInSwing.Add(combatBehaviour);
			if (sharedTarget != null)
			{
				sharedTarget.Add(combatBehaviour);
			}
			DamageInstance damageInstance = DamageInstance.GetDamage(Networkowner, damageId, hitPoint, targetTeam, damage, EDamageType.Slice, EDamageFromType.DirectAttack, vector, staggeringLevel, externalForcePower);
			damageInstance.criticalChancePercent += additionalCriticalChancePercent;
			damageInstance.criticalDamageRate += additionalCriticalDamageRate;
			// Example: instance damage 100 and additionalDamagePercent 10 give 110; then 5 percent
			// per attack at attackedCount 2 adds 110*5/100*2 = 11, for 121.
			damageInstance.damage += damageInstance.damage * additionalDamagePercent / 100f;
			float num = damageInstance.damage * (float)addDamagePercentPerAttack / 100f * (float)attackedCount;
			damageInstance.damage += num;
			damageInstance.ignoreDefense += ignoreDefense;
			damageInstance.elementalType = elementalType;
			if (elementalType == EDamageElementalType.Chaos && useChaosDamageColor)
			{
				damageInstance.SetCustomColor(true, chaosDamageColor);
			}
			// Only a Success result counts: it fires the callback, raises HitCount and sends the
			// hit RPC.
			if (combatBehaviour.ApplyDamage(damageInstance) == EApplyDamageResult.Success)
			{
				onAttack?.Invoke(combatBehaviour, damageInstance, this);
				flag = true;
			}
			if (flag)
			{
				result = true;
				hitCount++;
				RpcCollision(base.transform.position, combatBehaviour.transform.position, combatBehaviour);
			}
		}
		return result;
	}

	[ClientRpc]
	private void RpcCollision(Vector2 startPoint, Vector2 hitPoint, CombatBehaviour combatBehaviour)
	{
		float angleFromHitPoint = BratavexUtility.GetAngleFromVector(hitPoint - startPoint);
		if ((bool)bladeZoneFxSlashHitPrefab)
		{
			// Flips the effect horizontally to match the owner's facing, taken from the sign of
			// its x scale.
			float num = Mathf.Sign(Networkowner.transform.localScale.x);
			var vfx = SpriteFx.Pool.Spawn(bladeZoneFxSlashHitPrefab, hitPoint + Random.insideUnitCircle * 0.4f);
			vfx.SetRotation(new Vector3(0f, 0f, angleFromHitPoint + Random.Range(-45f, 45f)));
			Vector3 scale = vfx.transform.localScale;
			scale.x *= num;
			vfx.SetScale(scale);
		}
		if ((bool)combatBehaviour && !attackSucceededSoundEvent.IsNull)
		{
			var soundInst = RuntimeManager.CreateInstance(attackSucceededSoundEvent);
			soundInst.setParameterByName("Material", (int)combatBehaviour.BodyMaterial);
			// The Material parameter follows the target's body material and the sound plays at the
			// hit point; releasing right after start lets FMOD free the instance once playback
			// ends.
			soundInst.set3DAttributes(((Vector3)hitPoint).To3DAttributes());
			soundInst.start();
			soundInst.release();
		}
	}

	public override void Initialize(bool canBeTransparentOnMultiplayer, EDamageFromType fromType, string damageId, float damage, int staggeringLevel, float externalForcePower, UnitAvatar owner, long targetTeam, float height, Vector2 motionDataBegin, Vector2 motionDataEnd, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus = 0f, EDamageElementalType elementalType = EDamageElementalType.Physical)
	{
		this.fromType = fromType;
		this.damageId = damageId;
		this.damage = damage;
		Networkowner = owner;
		this.staggeringLevel = staggeringLevel;
		this.externalForcePower = externalForcePower;
		this.targetTeam = targetTeam;
		this.height = height;
		this.motionDataBegin = motionDataBegin;
		this.motionDataEnd = motionDataEnd;
		this.sharedTarget = sharedTarget;
		this.onAttack = onAttack;
		NetworkrangeBonus = rangeBonus;
		this.elementalType = elementalType;
		base.transform.position = motionDataBegin;
		base.transform.eulerAngles = new Vector3(0f, 0f, BratavexUtility.GetAngle(motionDataEnd, motionDataBegin));
		if ((bool)owner)
		{
			// The division is on integers, so one tick is added per full
			// addAttackCountPerAttackSpeed of attack speed, e.g. a stat of 32 with the default 15
			// adds 2, on top of the serialized count.
			bladeZoneAttackCount += owner.GetCustomStat(ECustomStat.AttackSpeed) / addAttackCountPerAttackSpeed;
			Debug.Log($"Blade Zone Attack Count: {bladeZoneAttackCount}");
		}
	}

    public override void OnSpawn()
	{
		// Resets hit tracking and per-tick damage growth for a fresh life.
		attackedInSwing.Clear();
		attackedCount = 0;
		bladeZoneAttackTimer.SetTimer(0f);
	}

	public override void OnSpawnFinalized() { }

	public override void DestroySelf(bool forceDestroy)
	{
		// forceDestroy is ignored; both overloads end in Despawn.
		Despawn();
	}

	public override void OnDespawn()
	{
		hitCount = 0;
		onAttack = null;
	}

	public virtual Vector2 GetSize(float degree)
	{
		return default;
	}

	protected virtual int CheckCollision(RaycastHit2D[] hits)
	{
        // Zero direction and distance make this an overlap test of a circle scaled by the range
        // bonus, e.g. radius 2.5 with bonus 0.2 gives 3; hits beyond the 30-slot buffer are
        // dropped.
        return Physics2D.CircleCastNonAlloc(base.transform.position, radius + radius * rangeBonus, Vector2.zero, hits, 0f, CombatManager.Topdown1FLayerMask);
	}

	[Header("Main Elements")]
	public string damageId = "";

	public Vector3 motionDataBegin = Vector3.zero;

	public Vector3 motionDataEnd = Vector3.zero;

	public int staggeringLevel = 1;

	public float externalForcePower = 2f;

	private List<CombatBehaviour> attackedInSwing = new List<CombatBehaviour>();

	[Header("Blade Zone")]
	public float radius = 2.5f;

	public Timer bladeZoneAttackTimer = new Timer(0.2f);

	/// <summary>
	/// Damage ticks before despawn, before Initialize adds the attack-speed bonus.
	/// </summary>
	public int bladeZoneAttackCount = 1;

	public int addAttackCountPerAttackSpeed = 15;

	public int addDamagePercentPerAttack = 5;

	public Timer bladeZoneFxSpawnTimer = new Timer(0.05f);

	public float bladeZoneFxOnCycleRandomRatio = 0.4f;

	public Timer bladeZoneFxSlashSpawnTimer = new Timer(0.05f);

	public float bladeZoneFxSlashSpawnRadiusOffset = 0.5f;

	public float bladeZoneFxSlashSpawnRadiusMin = 1f;

	public float bladeZoneFxSlashOnCycleRandomRatio = 0.4f;
}
