/*
 * Runs a support unit that, on the server, buffs one living ally of its faction with buffPrefab
 * after a wind-up. ReadyBuff confirms that a candidate exists, and RpcReadyBuff marks the ready
 * state and shows a circle. Update then waits for buffDelayTimer, calls StartBuff to pick and buff
 * a target, waits for buffActiveTimer and calls EndBuff. EndBuff, the target's death, this unit's
 * death and CancelCurrentAction all remove the buff. Each instance also owns a tree object that
 * appears once the unit lands and is destroyed with it.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 한 명의 주종을 대상으로 스킬을 사용, 사용 전 1.75초 동안은 스킬 사용 준비가 지속된다, 버프는 총 6초간 유지.
/// </summary>
public class Unit_FanaticBuffer : UnitAvatar
{
	public GameObject circleFxPrefab;
	public GameObject buffFxPrefab;
	public GameObject buffLineFxPrefab;

	[Header("Fanatic Buffer")]
	public Timer buffDelayTimer = new Timer(1.75f);
	public Timer buffActiveTimer = new Timer(6f);

	public CharacterBuff buffPrefab;

	public bool CanBuff => !IsReadyBuff;
	/// <summary>
	/// Set and cleared only inside RpcReadyBuff, RpcStartBuff and RpcEndBuff, while the server's
	/// Update and EndBuff read these values.
	/// </summary>
	public bool IsReadyBuff { get; private set; }
	public bool IsActiveBuff { get; private set; }

	[Header("Fragment")]
	public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();


	public GameObject treePrefab;
	public Transform treePoint;
    private GameObject curTree;
	
	protected override void Start()
	{
		base.Start();
		if (isServer)
		{
			// Faces a random side; Mathf.Sign returns 1 for 0, so the result is always -1 or 1.
			TopdownRigidbody.Direction = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
			RpcCreateTree();
		}
	}

	[ClientRpc]
	void RpcCreateTree()
	{
		// The tree is parented to this unit's parent, so it does not move with the body; it stays
		// inactive until Update sees the unit grounded.
		curTree = Instantiate(treePrefab, treePoint.position, Quaternion.identity, transform.parent);
		curTree.SetActive(false);
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (curTree)
		{
			Destroy(curTree.gameObject);
		}
		curTree = null;
	}
	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		EndBuff();
	}
	public override void Die(int hitLevel, DamageInstance diedFrom)
	{
		base.Die(hitLevel, diedFrom);
		if(buffTarget != null)
		{
			// Dying removes the buff from the target directly, without EndBuff or its RPCs.
			buffTarget.ForcedEndBuff(buffPrefab);
			buffTarget.OnDie -= BuffTarget_OnDie;
			buffTarget = null;
		}
	}
    protected override void DieClientside()
    {
        base.DieClientside();
		// Fragments are moved to the parent and shown, so they stay behind when the body is
		// removed.
		if (breakFxFragments.Count > 0)
		{
			foreach (var fragment in breakFxFragments)
			{
				Component component = (Component)fragment;
				component.transform.SetParent(transform.parent);
				component.gameObject.SetActive(true);
			}
		}
		//클라 파괴시 스프라이트 객체 파괴.
		if (circleFx != null)
		{
			// An inactive circle is removed at once; once the buff is active, the circle is asked
			// to end its animation instead.
			if (!IsActiveBuff )
			{
				circleFx.Despawn();
			}
			else
			{
				circleFxAnimation.EndRequest = true;
			}
			
			circleFx = null;
			circleFxAnimation = null;
		}
		if (curTree)
		{
			Destroy(curTree.gameObject);
		}
		curTree = null;
	}
   
	protected override void Update()
	{
		base.Update();

		if (curTree)
		{
			if (!curTree.activeSelf && TopdownRigidbody.IsGrounded)
				curTree.SetActive(true);
		}
		//서버가 아니면 상태값을 받아서 처리.
		if (!isServer)
			return;

		// Two-stage server loop: the delay timer runs until the buff starts, then the active timer
		// runs until EndBuff; a dead unit stops both.
		if (IsReadyBuff && !IsDead)
		{
			if (!IsActiveBuff)
			{
				if (buffDelayTimer.Update(Time.deltaTime))
				{
					StartBuff();
				}
			}
			else
			{
				if (buffActiveTimer.Update(Time.deltaTime))
				{
					EndBuff();
				}
			}
		}
	}

	/// <summary>
	/// 대상이 가진게 하나마나니까 이제 대상을 저장한다.
	/// </summary>
	UnitAvatar buffTarget;


	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var output = base.SetAnimationTransition();
		// The unit stays in ATTACK during the wind-up and returns to IDLE once the buff is active
		// or the ready state is cleared.
		output.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return IsReadyBuff && !IsActiveBuff; }),false));
		output.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return !IsReadyBuff || IsActiveBuff; })));
		return output;
	}

	//Set Buff Target

	public void ReadyBuff()
	{
		if (IsReadyBuff)
			return;

		// This only checks that at least one candidate exists; the actual target is chosen later
		// in StartBuff.
		List<UnitAvatar> targets = new List<UnitAvatar>();
		foreach(var target in CombatManager.Instance.GetAllCreatureInFaction(faction))
		{
			if (target == null)
				continue;
			if (target.gameObject == gameObject)
				continue;
			if (target.IsDead)
				continue;
			//다른 광신자는 제외.
			if (target is Unit_FanaticBuffer)
				continue;
			if (target.GetBuffInstanceByPrefab(buffPrefab) != null)
				continue;

			targets.Add(target);
		}
		if (targets.Count == 0)
		{
			return;
		}
		RpcReadyBuff();
	}
    void StartBuff()
	{
		if (!IsReadyBuff)
			return;
		if (IsActiveBuff)
			return;
		// Candidates are collected again because allies may die or gain the buff during the delay;
		// if none remain, the cycle ends through EndBuff.
		List<UnitAvatar> targets = new List<UnitAvatar>();
		foreach (var target in CombatManager.Instance.GetAllCreatureInFaction(faction))
		{
			if (target == null)
				continue;
			if (target.gameObject == gameObject)
				continue;
			if (target.IsDead)
				continue;
			//다른 광신자는 제외.
			if (target is Unit_FanaticBuffer)
				continue;
			if (target.GetBuffInstanceByPrefab(buffPrefab) != null)
				continue;
			targets.Add(target);
		}
		if (targets.Count > 0)
		{
			buffTarget = targets.GetRandom();
			// Subscribing lets the target's death end the cycle early; each path that clears
			// buffTarget unsubscribes again.
			buffTarget.OnDie += BuffTarget_OnDie;
			buffTarget.ApplyBuff(buffPrefab, 1f);
			RpcStartBuff(buffTarget.transform.position, buffTarget.TopdownActor.CenterYPos);
			return;
		}
		EndBuff();
		return;
	}
	[ClientRpc]
	public void RpcStartBuff(Vector2 targetPos, float PosY)
	{
		IsActiveBuff = true;

		// The line runs from 1.5 above the tree point to the target's centre height, with its
		// sprite height stretched to that distance and rotated to the offset's angle.
		Vector3 worldPos1 = treePoint.position + new Vector3(0, 1.5f);
		Vector3 worldPos2 = targetPos + Vector2.up * PosY;
		var lineFx = SpriteFx.Pool.Spawn(buffLineFxPrefab, worldPos1);

		Vector2 dir = (Vector2)worldPos2 - (Vector2)worldPos1;
		Vector2 newSize = lineFx.animator2D.GetSize();
		newSize.y = dir.magnitude;
		lineFx.animator2D.SetSize(newSize);
		lineFx.SetRotation(new Vector3(0, 0, BratavexUtility.GetAngle(dir)));

		curBuffFx = SpriteFx.Pool.Spawn(buffFxPrefab, treePoint.position + new Vector3(0, 0.0001f));
	}
	SpriteFx curBuffFx;
	public void EndBuff()
	{
		if (!isServer)
			return;
		if (!IsReadyBuff)
			return;

		// IsActiveBuff is read before RpcEndBuff clears it, so target cleanup and the fx despawn
		// happen only for a buff that actually started.
		if (IsActiveBuff)
		{
			if (buffTarget != null)
			{
				buffTarget.ForcedEndBuff(buffPrefab);
				buffTarget.OnDie -= BuffTarget_OnDie;
				buffTarget = null;
			}
			RpcDespawnBuffFx();
		}
		RpcEndBuff();
		// Both timers restart from zero for the next ReadyBuff.
		buffDelayTimer.Ratio = 0f;
		buffActiveTimer.Ratio = 0f;
	}

	private void BuffTarget_OnDie(DamageInstance obj)
	{
		EndBuff();
	}

	[ClientRpc]
	public void RpcDespawnBuffFx()
	{
		if(curBuffFx)
			curBuffFx.Despawn();
		curBuffFx = null;

	}

	SpriteFx circleFx;
	SpriteFxAnimation_FanaticBufferCircle circleFxAnimation;
	[ClientRpc]
	public void RpcReadyBuff()
	{
		IsReadyBuff = true;
		circleFx = SpriteFx.Pool.Spawn(circleFxPrefab, transform.position);
		circleFxAnimation = circleFx.overrideAnimationTransition as SpriteFxAnimation_FanaticBufferCircle;
	}
	[ClientRpc]
	public void RpcEndBuff()
	{
		if (circleFx != null)
		{
			if (!IsActiveBuff)
			{
				circleFx.Despawn();
			}
			else
			{
				circleFxAnimation.EndRequest = true;
			}
			circleFx = null;
			circleFxAnimation = null;
		}
		// The flags are cleared only after the circle branch, because that branch reads
		// IsActiveBuff.
		IsReadyBuff = false;
		IsActiveBuff = false;
	}

}
