/*
 * A networked glitch object that hovers at a set height, marks a landing spot, then drops and
 * bursts into a ring of bullets. Only the server runs StartStomp and its coroutine, and each
 * visible step reaches clients through a ClientRpc. The animator's state machine moves from IDLE
 * to the fall state once RpcStartStomp sets the trigger, then to landing when the rigidbody
 * reports grounded. The two ready effects are kept in fields so that RpcDespawnStompReadyFx or
 * OnStopClient can remove them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class AskardGlitchObject_Stomp : NetworkBehaviour
{
	private Unit_Askard_Chapter2 owner;

	public Animator2D_SpriteRenderer animator;

	public TopdownRigidbody topdownRigidbody;

	public TopdownActorRenderingMetadata topdownActor;

	[Header("Stomp")]
	public GameObject ImpactFxPrefab;

	public MeleeCollision stompCollisionPrefab;

	public GameObject stompBulletPrefab;

	public int stompBulletCount = 8;

	public GameObject stompReadyFxPrefab;

	public GameObject stompReadyBackFxPrefab;

	public GameObject stompFxPrefab;

	private float stompPosition;

	private float stompWaitTime;

	private SpriteFx stompReadyFx;

	private SpriteFx stompReadyBackFx;

	public Transform stompReadyFxPoint;

	public Transform stompFxPoint;

	private Coroutine curCoroutine;

	private int idx;

	private Trigger stompStartTrigger = new Trigger();

	private Vector2 targetPos = Vector2.zero;

	private void Start()
	{
		List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
		// The trigger is set only by RpcStartStomp, so the fall animation starts on each client
		// when the server begins the drop.
		list.Add(new FSMTransitionMetadata("IDLE", "PHASE_1_WAVE_FALL", new FSMTransitionCriteria(() => stompStartTrigger.IsTriggered()), false));
		list.Add(new FSMTransitionMetadata("PHASE_1_WAVE_FALL", "PHASE_1_WAVE_LANDING", new FSMTransitionCriteria(() => topdownRigidbody.IsGrounded), false));
		List<FSMTransitionMetadata> defaultState = list;
		animator.SetTransition(defaultState);
	}

	/// <summary>
	/// idx is stored after the coroutine starts, but the coroutine reads it only after several
	/// yields, so it sees the new value.
	/// </summary>
	public void StartStomp(Unit_Askard_Chapter2 owner, Vector2 pos, float yPos, float waitTime, int idx)
	{
		if (base.isServer)
		{
			this.owner = owner;
			targetPos = pos;
			stompPosition = yPos;
			stompWaitTime = waitTime;
			curCoroutine = StartCoroutine(StompCoroutine());
			this.idx = idx;
		}
	}

	public void Destroy()
	{
		if (base.isServer && (bool)base.gameObject)
		{
			NetworkServer.Destroy(base.gameObject);
		}
	}

	public override void OnStopClient()
	{
		base.OnStopClient();
		if (stompReadyFx != null)
		{
			stompReadyFx.Despawn();
			stompReadyFx = null;
		}
		if (stompReadyBackFx != null)
		{
			stompReadyBackFx.Despawn();
			stompReadyBackFx = null;
		}
	}

	/// <summary>
	/// Timeline for waitTime 3: the warning appears one frame in, the ready effects appear at 2 s,
	/// and the drop begins at 3 s.
	/// </summary>
	private IEnumerator StompCoroutine()
	{
		Vector2 vector = targetPos - (Vector2)base.transform.position;
		RpcSetDir(Mathf.Sign(vector.x));
		// Zero gravity keeps the object suspended at stompPosition until the drop.
		topdownRigidbody.SetGravityVelocityAndScale(0f, 0f);
		topdownRigidbody.YPosition = stompPosition;
		yield return null;
		RpcCreateStompAttackWarning(owner.GetHostileFactionLayers(EDamageFromType.None), targetPos);
		yield return new WaitForSeconds(stompWaitTime - 1f);
		RpcCreateStompReadyFx();
		RpcCreateImpactAttackFx();
		yield return new WaitForSeconds(1f);
		RpcDespawnStompReadyFx();
		// Falls at -40 until grounded, which also fires the animator's landing transition.
		topdownRigidbody.SetGravityVelocityAndScale(-40f, 1f);
		RpcStartStomp();
		while (!topdownRigidbody.IsGrounded)
		{
			yield return null;
		}
		RpcCreateStompFx();
		// Resets the height so the hit and the bullets start from ground level.
		topdownRigidbody.YPosition = 0f;
		MeleeCollision.Pool.Spawn(stompCollisionPrefab.gameObject, base.transform.position, false, EDamageFromType.None, null, owner.RequestStandardDamage() * owner.stompDamage, 25, 5f, owner, owner.GetHostileFactionLayers(EDamageFromType.None), 0f, base.transform.position, base.transform.position, null, null, 0f, EDamageElementalType.Physical, true);
		RpcStompShakeCamera();
		// Starts half a step off plus a random turn; with 8 bullets the step is 45, so the first
		// angle is 22.5 plus 0–360.
		float num = 360f / (float)stompBulletCount * 0.5f + UnityEngine.Random.Range(0f, 360f);
		float num2 = 0f;
		while (num2 < 360f)
		{
			Vector3 vector2 = BratavexUtility.GetVector3FromAngle(num + num2);
			// Squashes the vertical part so the ring spreads as a flattened ellipse.
			vector2.y *= 0.75f;
			// Later stomps fire faster bullets: idx 0 gives 0.7, idx 1 gives 1.3, idx 2 gives 1.9.
			Bullet.Pool.Spawn(stompBulletPrefab, base.transform.position + vector2 * 1f, false, EDamageFromType.None, null, owner.RequestStandardDamage() * owner.stompDamage, 25, 5f, owner, owner.GetHostileFactionLayers(EDamageFromType.None), 0.3f, base.transform.position, base.transform.position + vector2, null, null, 0f, EDamageElementalType.Physical, true).SetSpeedScale(0.7f + 0.6f * (float)idx);
			num2 += 360f / (float)stompBulletCount;
		}
		// Server-side removal takes the object off every client.
		Destroy();
	}

	[ClientRpc]
	public void RpcCreateStompFx()
	{
		GameCamera.Instance.radialDistortion.Play(base.transform.position, RadialDistortion.Type.Strong);
		SpriteFx.Pool.Spawn(stompFxPrefab, stompFxPoint.position, null);
	}

	[ClientRpc]
	private void RpcCreateStompAttackWarning(long ownerHostileLayers, Vector3 pos)
	{
		// Shown when there is no CombatManager, or when it allows warnings for these hostile
		// layers.
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(ownerHostileLayers))
		{
			// Lasts stompWaitTime − 0.5, so it ends about half a second before the drop begins.
			AOEWarningFactory.CreateAoe_Ellipse(pos, pos, AOEWarningFactory.HostileWarningColor, 8f, stompWaitTime - 0.5f);
		}
	}

	[ClientRpc]
	public void RpcCreateImpactAttackFx()
	{
		SpriteFx.Pool.Spawn(ImpactFxPrefab, base.transform.position + Vector3.down * 0.0001f, null).SetBodyYPos(topdownActor.CenterYPos);
	}

	[ClientRpc]
	public void RpcCreateStompReadyFx()
	{
		Vector3 position = new Vector3(stompReadyFxPoint.position.x, base.transform.position.y + 0.0001f);
		stompReadyFx = SpriteFx.Pool.Spawn(stompReadyFxPrefab, position, null);
		stompReadyFx.SetBodyYPos(topdownActor.YPos + stompReadyFxPoint.localPosition.y);
		stompReadyBackFx = SpriteFx.Pool.Spawn(stompReadyBackFxPrefab, position, null);
		stompReadyBackFx.SetBodyYPos(topdownActor.YPos + stompReadyFxPoint.localPosition.y);
	}

	[ClientRpc]
	public void RpcDespawnStompReadyFx()
	{
		if (stompReadyFx != null)
		{
			stompReadyFx.Despawn();
			stompReadyFx = null;
		}
		if (stompReadyBackFx != null)
		{
			stompReadyBackFx.Despawn();
			stompReadyBackFx = null;
		}
	}

	[ClientRpc]
	public void RpcStompShakeCamera()
	{
		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Impact, Vector2.up * 0.1875f, 0.2f, 1f);
	}

	[ClientRpc]
	public void RpcStartStomp()
	{
		stompStartTrigger.SetValue(value: true);
	}

	[ClientRpc]
	public void RpcSetDir(float dir)
	{
		topdownRigidbody.Direction = dir;
	}
}
