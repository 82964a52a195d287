/*
 * Runs a unit with two patterns: a tracked rush strike and a two-hit combo. Both start only from
 * Idle in the synced patternState, so one runs at a time. StartRushAttack and StartComboAttack
 * send RPCs that fire client triggers, set attackPhase and steering, and spawn ground warnings.
 * Later step methods spawn the damaging collision or attack on the server and swing effects on
 * clients. During a rush, Update moves the synced rushTargetPosition toward the target until
 * ShowAnimation stops tracking, and every client's warning area follows it. Cancelling resets
 * server state, and the cancel RPC restores visibility, steering and warnings on clients.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_FanaticDemonSamurai : UnitAvatar
{
	public enum EPatternState
	{
		Idle,
		BasicAttack,
		Rush
	}

	[Header("Pattern")]
	[SyncVar]
	public EPatternState patternState;

	[Header("Rush Attack")]
	[SyncVar]
	public Vector2 rushTargetPosition;

	public GameObject rushAttackCollisionPrefab;

	/// <summary>
	/// StartRushAttack sets this to Vector2.right; it only places the collision's end point one
	/// unit past the aim point.
	/// </summary>
	public Vector2 rushDirectionServer;

	public UnitAvatar rushTargetServer;

	private Trigger rushAttackTriggerClient = new Trigger();

	private Trigger comboAttackTriggerClient = new Trigger();

	[Header("Basic Attack")]
	public NewWeaponFireData[] comboAttackData = new NewWeaponFireData[2];

	[Header("Attack Warning")]
	private UI_AOEWarning_MeleeAttackLine attackWarningObject;

	private UI_AOEWarning_MeleeAttackLine_Windmill attackWarningObject_Area;

	[Header("Fragment")]
	public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();

	private Timer attackDashSilhouetteFxTimer = new Timer(0.2f);

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();
		// IDLE and MOVE follow IsAvailableMoveByInput; either can enter COMBOATTACK or RUSHATTACK
		// when its client trigger fires, and both attacks return straight to IDLE.
		list.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("MOVE", "COMBOATTACK", new FSMTransitionCriteria(() => comboAttackTriggerClient.IsTriggered()), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("IDLE", "COMBOATTACK", new FSMTransitionCriteria(() => comboAttackTriggerClient.IsTriggered()), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("COMBOATTACK", "IDLE", new FSMTransitionCriteria(() => true)));
		list.Add(new FSMTransitionMetadata("MOVE", "RUSHATTACK", new FSMTransitionCriteria(() => rushAttackTriggerClient.IsTriggered()), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("IDLE", "RUSHATTACK", new FSMTransitionCriteria(() => rushAttackTriggerClient.IsTriggered()), leaveTrigger: false));
		list.Add(new FSMTransitionMetadata("RUSHATTACK", "IDLE", new FSMTransitionCriteria(() => true)));
		return list;
	}

	protected override void Update()
	{
		base.Update();
		// Warnings despawned elsewhere are dropped; the combo line keeps turning toward the look
		// target, and the rush area is moved onto the synced aim point.
		if ((bool)attackWarningObject)
		{
			if (!attackWarningObject.IsSpawned)
			{
				attackWarningObject = null;
			}
			else
			{
				float angle = BratavexUtility.GetAngle(CurrentLookingPosition, base.transform.position);
				attackWarningObject.SetAngle(angle);
			}
		}
		if ((bool)attackWarningObject_Area)
		{
			if (!attackWarningObject_Area.IsSpawned)
			{
				attackWarningObject_Area = null;
			}
			else
			{
				attackWarningObject_Area.transform.position = rushTargetPosition;
			}
		}
		// Whenever the 0.2-second timer reports true, a black copy of the current body sprite is
		// left at the unit's position with its scale.
		if (attackDashSilhouetteFxTimer.Update(Time.deltaTime))
		{
			SilhouetteFx silhouetteFx = SilhouetteFx.Pool.Spawn((Vector2)base.transform.position + new Vector2(0f, 0.001f));
			silhouetteFx.SetSprite(TopdownActor.bodyRenderer.sprite, Color.black, base.transform.localScale, 0.4f);
		}
		// Tracking runs only on the server, during Rush, while rushTargetServer is set, at 5 units
		// per second; a still target 2 units away is reached in 0.4 seconds.
		if (patternState == EPatternState.Rush && base.isServer && (bool)rushTargetServer)
		{
			rushTargetPosition = Vector2.MoveTowards(rushTargetPosition, rushTargetServer.transform.position, 5f * Time.deltaTime);
		}
	}

	protected override void DieClientside()
	{
		base.DieClientside();
		// Fragments are moved to the unit's parent before being shown, so they are no longer
		// children of the dying unit.
		if (breakFxFragments.Count <= 0)
		{
			return;
		}
		foreach (Unit_LibraryLivingStatue_Fragment breakFxFragment in breakFxFragments)
		{
			breakFxFragment.transform.SetParent(base.transform.parent);
			breakFxFragment.gameObject.SetActive(value: true);
		}
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// Server-side reset only; client visuals are restored in OnRpcCancelCurrentAction.
		patternState = EPatternState.Idle;
		rushTargetServer = null;
		rushDirectionServer = default(Vector2);
	}

	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		steeringSpeed = 1f;
		// Re-enables the body in case the cancel came between HideAnimation and
		// EndRushAttackAnimation.
		TopdownActor.bodyRenderer.enabled = true;
		if ((bool)attackWarningObject)
		{
			attackWarningObject.Despawn();
			attackWarningObject = null;
		}
		if ((bool)attackWarningObject_Area)
		{
			attackWarningObject_Area.Despawn();
			attackWarningObject_Area = null;
		}
	}

	public void StartRushAttack(UnitAvatar rushTarget)
	{
		// Ignored unless Idle, so a rush cannot start over a running combo or rush.
		if (patternState == EPatternState.Idle)
		{
			rushTargetServer = rushTarget;
			rushDirectionServer = Vector2.right;
			rushTargetPosition = base.transform.position;
			patternState = EPatternState.Rush;
			RpcStartRushAttack();
		}
	}

	[ClientRpc]
	private void RpcStartRushAttack()
	{
		rushAttackTriggerClient.SetValue();
		attackPhase = EMonsterAttackPhase.Ready;
		if ((bool)attackWarningObject_Area)
		{
			attackWarningObject_Area.Despawn();
			attackWarningObject_Area = null;
		}
		if ((bool)CombatManager.Instance && !CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			return;
		}
		// A 6 by 4 area warning at the unit's position, which Update then moves onto
		// rushTargetPosition; it is skipped when CombatManager reports warnings hidden for this
		// unit.
		Vector2 size = new Vector2(6f, 4f);
		attackWarningObject_Area = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(base.transform.position, size, 0f, 0.65f, 0.1f, AOEWarningFactory.HostileWarningColor);
	}

	/// <summary>
	/// Hides the body on the calling side only; EndRushAttackAnimation and the cancel RPC show it
	/// again.
	/// </summary>
	public void HideAnimation()
	{
		TopdownActor.bodyRenderer.enabled = false;
	}

	public void ShowAnimation()
	{
		if (base.isServer)
		{
			StartCoroutine(SpawnRushAttackCollision());
		}
	}

	private IEnumerator SpawnRushAttackCollision()
	{
		// Clearing the target stops Update's tracking, which freezes rushTargetPosition for the
		// 0.24-second delay before the hit lands there.
		rushTargetServer = null;
		yield return new WaitForSeconds(0.24f);
		// The collision uses standard damage and runs from the aim point to one unit to its right.
		MeleeCollision.Pool.Spawn(rushAttackCollisionPrefab, rushTargetPosition, isArea: false, EDamageFromType.DirectAttack, "RushAttack", RequestStandardDamage(), 0, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, rushTargetPosition, rushTargetPosition + rushDirectionServer);
	}

	public void EndRushAttackAnimation()
	{
		TopdownActor.bodyRenderer.enabled = true;
		if (base.isServer)
		{
			patternState = EPatternState.Idle;
			rushTargetServer = null;
		}
		steeringSpeed = 1f;
	}

	/// <summary>
	/// Sets BasicAttack and triggers the combo on clients; the client RPC also slows steering to
	/// 0.2 until EndComboAttackAnimation or the cancel RPC restores 1.
	/// </summary>
	[Server]
	public void StartComboAttack()
	{
		if (patternState == EPatternState.Idle)
		{
			patternState = EPatternState.BasicAttack;
			RpcStartComboAttack();
		}
	}

	[ClientRpc]
	private void RpcStartComboAttack()
	{
		comboAttackTriggerClient.SetValue();
		attackPhase = EMonsterAttackPhase.Ready;
		steeringSpeed = 0.2f;
	}

	public void ComboAttack0WarningAnimation()
	{
		ComboAttackWarning(0);
	}

	public void ComboAttack1WarningAnimation()
	{
		ComboAttackWarning(1);
	}

	/// <summary>
	/// Builds the line warning for combo hit idx, 0 or 1 to match comboAttackData's two entries,
	/// replacing any previous warning.
	/// </summary>
	private void ComboAttackWarning(int idx)
	{
		if ((bool)attackWarningObject)
		{
			attackWarningObject.Despawn();
			attackWarningObject = null;
		}
		if ((bool)CombatManager.Instance && !CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			return;
		}
		// Length is the dash distance plus half the projectile length, and width is the projectile
		// width; a dash of 2 with projectile size (1, 3) gives (1, 3.5), placed 1.5 units ahead
		// along the look direction.
		Vector2 vector = new Vector2(0f, comboAttackData[idx].CalculateAttackDashDistance());
		Vector2 normalized = (CurrentLookingPosition - (Vector2)base.transform.position).normalized;
		Vector2 vector2 = (Vector2)base.transform.position + normalized * 1.5f;
		float angleFromVector = BratavexUtility.GetAngleFromVector(normalized * vector.y);
		Vector2 projectileSize = comboAttackData[idx].GetProjectileSize(angleFromVector);
		vector.x += projectileSize.x;
		vector.y += projectileSize.y * 0.5f;
		attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(vector2, vector, angleFromVector, 0.6f, 0.1f, AOEWarningFactory.HostileWarningColor);
	}

	public void FireComboAttack0Animation()
	{
		FireComboAttackAnimation(0);
	}

	public void FireComboAttack1Animation()
	{
		FireComboAttackAnimation(1);
	}

	/// <summary>
	/// The server creates the hit from 1.5 units ahead to 4 units further; clients spawn the swing
	/// effect rotated to the look angle, and a host does both.
	/// </summary>
	private void FireComboAttackAnimation(int idx)
	{
		Vector2 normalized = (CurrentLookingPosition - (Vector2)base.transform.position).normalized;
		Vector2 vector = (Vector2)base.transform.position + normalized * 1.5f;
		if (base.isServer)
		{
			comboAttackData[idx].CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, vector, vector + normalized * 4f, 0f, null);
		}
		if (base.isClient)
		{
			comboAttackData[idx].CreateSwingFx(false, base.transform, vector, new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(normalized)));
		}
	}

	/// <summary>
	/// patternState returns to Idle on the server only, but steering is restored on every side.
	/// </summary>
	public void EndComboAttackAnimation()
	{
		if (base.isServer)
		{
			patternState = EPatternState.Idle;
		}
		steeringSpeed = 1f;
	}
}
