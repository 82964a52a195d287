/*
 * A monster that is taken into a golem and later thrown out of it, either stunned or dying.
 * Transforming and OutFromGolem switch the movement collider on whichever side calls them. On the
 * server they then broadcast RpcTransforming or RpcOutFromGolem, which set isTransform and isStun
 * on clients, and the animation transitions read those flags. Each client spawns its own stun and
 * dying effects and tracks them, so Update keeps the stun effect above the body and OnDisable
 * stops the dying one.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_MadArmadillo : UnitAvatar
{
	[Header("Mad Armadillo")]
	public GameObject golemPrefab = null;
	public System.Action OnTransform;

	private bool isTransform = false;
	public bool IsTransform => isTransform;

	private bool isStun = false;
	public GameObject stunFxPrefab;
	private SpriteFx curStunFx;

	public ElementalParticle dyingFxPrefab;
	private ElementalParticle curDyingFx;

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> transList = base.SetAnimationTransition();

		// TRANSFORM and STUN can only be entered from IDLE, and the unit leaves each one once its
		// flag clears.
		transList.Add(new FSMTransitionMetadata("IDLE", "TRANSFORM", new FSMTransitionCriteria(() => { return IsTransform; })));
		transList.Add(new FSMTransitionMetadata("IDLE", "STUN", new FSMTransitionCriteria(() => { return isStun; })));
		transList.Add(new FSMTransitionMetadata("STUN", "IDLE", new FSMTransitionCriteria(() => { return isStun == false; })));

		transList.Add(new FSMTransitionMetadata("TRANSFORM", "IDLE", new FSMTransitionCriteria(() => { return IsTransform == false; })));

		return transList;
	}

	public void TransformingEnd()
	{
		// Clearing after invoking means each subscriber runs once per subscription.
		OnTransform?.Invoke();
		OnTransform = null;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if(curDyingFx != null)
		{
			curDyingFx.Stop();
			curDyingFx = null;
		}
	}

	public void CreateDyingFx()
	{
		if (isServer == false)
			return;

		RpcCreateDyingFx();
	}

	[ClientRpc]
	public void RpcCreateDyingFx()
	{
		curDyingFx = GameObject.Instantiate(dyingFxPrefab, TopdownActor.body.transform);
		curDyingFx.SetMatrix(true, TopdownActor.body.transform.position, TopdownActor.size);
	}

	public void Transforming()
	{
		TopdownRigidbody.MovementCollider.isTrigger = true;

		if (isServer == false)
			return;

		TopdownRigidbody.Direction = 1f;

		RpcTransforming();
	}

	[ClientRpc]
	public void RpcTransforming()
	{
		steeringSpeed = 0f;
		lookAtAimedDir = false;

		isTransform = true;
		isStun = false;

		RemoveStunFx();
	}

	public void OutFromGolem(bool dramayicDaying=false)
	{
		TopdownRigidbody.MovementCollider.isTrigger = false;

		if (isServer == false)
			return;

		RpcOutFromGolem(dramayicDaying);

		// Random.Range with int arguments excludes the upper bound, so it adds 13, 14 or 15 to the
		// upward velocity.
		TopdownRigidbody.SetGravityVelocity(TopdownRigidbody.GravityVelocity + Random.Range(13, 16));

		// In the dramayicDaying case invulnerability is lifted only around ApplyDamage, so this
		// hit lands; invulnerability is then turned back on.
		if(dramayicDaying)
			StopInvulnerable();

		// A Fall-type hit that pushes the unit in a random direction between 120° and 240°, that
		// is 180° ± 60°.
		DamageInstance instance = DamageInstance.GetDamage(null, null, transform.position + Vector3.up, 0xffffffffu, 0,
			EDamageType.Fall, EDamageFromType.DirectAttack, BratavexUtility.GetVector2FromAngle(180f + Random.Range(-60f, 60f)),
			50, Random.Range(1f, 4.5f));

		ApplyDamage(instance);

		if (dramayicDaying)
			StartInvulnerable();

		if (dramayicDaying)
			StartHitFeedback(999, 0, 999);
	}

	[ClientRpc]
	public void RpcOutFromGolem(bool dramayicDaying)
	{
		steeringSpeed = 1f;
		lookAtAimedDir = true;

		isTransform = false;

		if (dramayicDaying == false)
		{
			// Only an exit without dramayicDaying stuns; the stun effect sits 0.25 above the top
			// of the body.
			isStun = true;

			if (stunFxPrefab != null)
			{
				curStunFx = SpriteFx.Pool.Spawn(stunFxPrefab, transform.position, null);
				curStunFx.SetBodyYPos(TopdownRigidbody.YPosition + this.TopdownActor.size.y + 0.25f);
				curStunFx.SetParent(transform);
			}
		}
	}

	public void ForcedStopStun()
	{
		if (isServer == false)
			return;

		RpcForcedStopStun();
	}

	[ClientRpc]
	public void RpcForcedStopStun()
	{
		isStun = false;
	}

	public void RemoveStunFx()
	{
		if (isServer == false)
			return;

		RpcRemoveStunFx();
	}

	[ClientRpc]
	public void RpcRemoveStunFx()
	{
		if (curStunFx)
			curStunFx.Despawn();

		curStunFx = null;
	}

	protected override void Update()
	{
		base.Update();

		if(curStunFx)
		{
			curStunFx.SetBodyYPos(TopdownRigidbody.YPosition + this.TopdownActor.size.y + 0.25f);
		}
	}
}
