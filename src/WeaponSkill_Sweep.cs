/*
 * Extends blocking with a charged sweep: while the guard is up a timer charges, and releasing the
 * block after it completes triggers the charge-fire animation. The fire animation hook performs a
 * dash attack at once and schedules a second sweep attack that Update runs after sweepDelayTimer
 * finishes. The guard is kept up past the skill animation and only dropped when the block is truly
 * released.
 */
using FMODUnity;
using UnityEngine;

public class WeaponSkill_Sweep : WeaponSkill_Blocking
{
	public NewWeaponFireData sweepDashFireData;
	public NewWeaponFireData sweepFireData;
	
	[Header("Dash&Sweep")]
	public Timer chargingTimer = new Timer(0.33f);
	public Timer sweepDelayTimer = new Timer(0.7f);
	
	public GameObject[] chargeAttackFxPrefabByDirection = new GameObject[0];
	
	public StudioEventEmitter sweepDashSoundEvent;
	public StudioEventEmitter startChargeSoundEvent;
	public StudioEventEmitter chargeCompleteSoundEvent;
	public GameObject chargingLoopFxPrefab;
	public GameObject chargeCompleteFxPrefab;

	private bool isSweepDelay = false;

	private SpriteFx chargingFx;
	
	protected override void Update()
	{
		base.Update();

		if (isSweepDelay)
		{
			if (sweepDelayTimer.Update(Time.deltaTime))
			{
				isSweepDelay = false;
				
				CreateAttack(sweepFireData, MainWeapon.Owner.transform.position, null);
			}
		}

		if (IsBlocking)
		{
			// Accumulates only until the timer completes, so the sound and completion effect play
			// once per charge.
			if (chargingTimer.Check() == false)
			{
				chargingTimer.AddTimer(Time.deltaTime);

				if (chargingTimer.Check())
				{
					if (chargeCompleteSoundEvent)
					{
						chargeCompleteSoundEvent.Play();
					}

					var completeFx = SpriteFx.Pool.Spawn(chargeCompleteFxPrefab, MainWeapon.Owner.transform.position + new Vector3(0f, -0.0001f), null);
					completeFx.SetParent(MainWeapon.Owner.transform);
					completeFx.SetBodyYPos(MainWeapon.Owner.UnitAvatar.TopdownActor.CenterYPos);
				}
			}
		}
	}

	protected override void OnStartAttack()
	{
		base.OnStartAttack();
		
		chargingTimer.SetTimer(0f);
	}

	protected override void TrulyStopAttack()
	{
		base.TrulyStopAttack();
		
		// Calls the blocking base version directly, since this class's own EndBlocking does
		// nothing; the guard therefore drops on release rather than at the end of the skill
		// animation.
		base.EndBlocking();
		
		if (chargingFx)
		{
			chargingFx.Despawn();
			chargingFx = null;
		}

		// An incomplete charge just ends the block without firing.
		if (chargingTimer.Check())
		{
			MainWeapon.Owner.animator.SetTrigger(AnimHashContainer.Instance.ChargeFireHash);
		}
	}

	protected override void OnStuck()
	{
		base.OnStuck();
		// Cancels a scheduled sweep so an interrupted fire does not land its second hit.
		isSweepDelay = false;
		sweepDelayTimer.SetTimer(0f);
		
		MainWeapon.Owner.animator.ResetTrigger(AnimHashContainer.Instance.ChargeFireHash);
	}

	private void CreateAttack(NewWeaponFireData fireData, Vector3 position, System.Collections.Generic.List<CombatBehaviour> sharedTarget)
	{
		var entityShoulderHeight = MainWeapon.Entity.wieldEntity.shoulderPosition.y;
		var shoulderPosition = position - new Vector3(0f, entityShoulderHeight, 0f);
		var shoulderToAimCursorDirection = (Vector3) (MainWeapon.AimedPosition - new Vector2(0f, entityShoulderHeight));

		var weaponDamage = MainWeapon.RequestDamage();
		var critical = 0f;

		// Damage is weapon damage times the WeaponDamageBonus percent; 20 with a bonus of 50 gives
		// 10.
		var bonus = MainWeapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) * 0.01f;
		var damage = weaponDamage * bonus;
	}

	protected override void EndBlocking()
	{
		return;
	}

	protected override void BeginWeaponSkillAnimation()
	{
		base.BeginWeaponSkillAnimation();

		chargingFx = SpriteFx.Pool.Spawn(chargingLoopFxPrefab, MainWeapon.Owner.transform.position + new Vector3(0f, -0.0001f), null);
		chargingFx.SetParent(MainWeapon.Owner.transform);
		chargingFx.SetBodyYPos(MainWeapon.Owner.UnitAvatar.TopdownActor.CenterYPos);
	}

	protected override void BeginWeaponSkillFireAnimation()
	{
		base.BeginWeaponSkillFireAnimation();
		
		MainWeapon.Owner.UnitAvatar.steeringSpeed -= 2f;

		if (sweepDashSoundEvent)
		{
			sweepDashSoundEvent.Play();
		}

		if (chargeAttackFxPrefabByDirection.Length > 0)
		{
			var angleStep = 360f / chargeAttackFxPrefabByDirection.Length;
			// Same slicing as the charge attack; with 4 prefabs the step is 90, so a z of 300
			// gives 345, index 3.
			var specificAngle = MainWeapon.Owner.shoulder.swingPoint.eulerAngles.z + angleStep * 0.5f;
			if (specificAngle < 0f)
			{
				specificAngle += 360f;
			}

			var fxIndex = Mathf.FloorToInt(specificAngle / angleStep);
			if (fxIndex >= chargeAttackFxPrefabByDirection.Length)
			{
				fxIndex = 0;
			}

			var fx = SpriteFx.Pool.Spawn(chargeAttackFxPrefabByDirection[fxIndex], MainWeapon.Owner.transform.position, null);
		}
		
		CreateAttack(sweepDashFireData, MainWeapon.Owner.transform.position, null);
		
		// The follow-up sweep fires from Update at the owner's position when sweepDelayTimer
		// completes.
		isSweepDelay = true;
		sweepDelayTimer.SetTimer(0f);
	}

	protected override void EndWeaponSkillFireAnimation()
	{
		base.EndWeaponSkillFireAnimation();
		
		MainWeapon.Owner.UnitAvatar.steeringSpeed += 2f;
	}
}
