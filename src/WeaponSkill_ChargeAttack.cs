/*
 * Implements a hold-to-charge attack: pressing starts a looping charge effect and a timer, Update
 * advances it through two completion stages with sounds and effects, and releasing after the first
 * stage triggers the charge-fire animation with a stored power ratio. The fire animation hook then
 * spawns a direction-matched effect and reads the weapon damage, slowing steering until the fire
 * animation ends. chargingPhase and chargingTimer are shared between Update, OnStartAttack and
 * OnStopAttack.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class WeaponSkill_ChargeAttack : WeaponSkill
{
	public NewWeaponFireData chargeFireData;
	public NewWeaponFireData fullChargeFireData;
	
	public StudioEventEmitter startChargeSoundEvent;
	public StudioEventEmitter chargePhase1SoundEvent;
	public StudioEventEmitter chargePhase2SoundEvent;
	public StudioEventEmitter startAttackSoundEvent;
	
	[Header("Charge Attack")]
	public GameObject chargingLoopFxPrefab;
	public GameObject chargeCompleteLoopFxPrefab;
	public GameObject chargeCompleteFxPrefab;
	public GameObject chargeAttackSwingFxPrefab;
	public GameObject fullChargeAttackSwingFxPrefab;
	public GameObject[] chargeAttackFxPrefabByDirection = new GameObject[0];
	
	private Timer chargingTimer = new Timer(1f);
	private SpriteFx chargingFx;

	private float chargedPowerRatio = 0f;
	/// <summary>
	/// 0 means not charging, 1 charging toward the first stage, 2 toward full charge, 3 fully
	/// charged; only OnStartAttack sets it to 1 and only OnStopAttack back to 0.
	/// </summary>
	private int chargingPhase = 0;

	private List<CombatBehaviour> sharedTargetInSwing = new List<CombatBehaviour>();

	private Timer chargeCounterTimer = new Timer(0.3f);
	/// <summary>
	/// Set for a short window after each charged swing starts and cleared when chargeCounterTimer
	/// completes in Update.
	/// </summary>
	private bool chargeCounter = false;

	private void Update()
	{
		if (chargingPhase != 0)
		{
			chargingTimer.AddTimer(Time.deltaTime);

			if (chargingPhase == 1)
			{
				// The first stage is reached once GetTimer reaches 0.3333; moving to phase 2 makes
				// this block run once per charge.
				if (chargingTimer.GetTimer() >= 0.3333f)
				{
					// 첫 단계 완료
					if (chargePhase1SoundEvent)
					{
						chargePhase1SoundEvent.Play();
					}
					
					var completeFx = SpriteFx.Pool.Spawn(chargeCompleteFxPrefab, MainWeapon.Owner.transform.position + new Vector3(0f, -0.0001f), null);
					completeFx.SetParent(MainWeapon.Owner.transform);
					completeFx.SetBodyYPos(MainWeapon.Owner.UnitAvatar.TopdownActor.CenterYPos);
					
					chargingPhase = 2;
				}
			}
			else if (chargingPhase == 2)
			{
				if (chargingTimer.Check())
				{
					// 모두 완료
					if (chargePhase2SoundEvent)
					{
						chargePhase2SoundEvent.Play();
					}
					
					var completeFx = SpriteFx.Pool.Spawn(chargeCompleteFxPrefab, MainWeapon.Owner.transform.position + new Vector3(0f, -0.0001f), null);
					completeFx.SetParent(MainWeapon.Owner.transform);
					completeFx.SetBodyYPos(MainWeapon.Owner.UnitAvatar.TopdownActor.CenterYPos);
					
					chargingPhase = 3;
					
					// The charging loop is despawned before its replacement is spawned so only one
					// loop effect follows the owner.
					if (chargingFx)
					{
						chargingFx.Despawn();
						chargingFx = null;
					}
					
					chargingFx = SpriteFx.Pool.Spawn(chargeCompleteLoopFxPrefab, MainWeapon.Owner.transform.position + new Vector3(0f, -0.0001f), null);
					chargingFx.SetParent(MainWeapon.Owner.transform);
					chargingFx.SetBodyYPos(MainWeapon.Owner.UnitAvatar.TopdownActor.CenterYPos);
				}
			}
		}

		if (chargeCounter)
		{
			if (chargeCounterTimer.Update(Time.deltaTime))
			{
				chargeCounter = false;
			}
		}
	}

	protected override void OnStartAttack()
	{
		base.OnStartAttack();
		
		chargingFx = SpriteFx.Pool.Spawn(chargingLoopFxPrefab, MainWeapon.Owner.transform.position + new Vector3(0f, -0.0001f), null);
		chargingFx.SetParent(MainWeapon.Owner.transform);
		chargingFx.SetBodyYPos(MainWeapon.Owner.UnitAvatar.TopdownActor.CenterYPos);

		chargingPhase = 1;
		chargedPowerRatio = 0f;
		chargingTimer.SetTimer(0f);
		
		MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsChargingHash, true);
		
		if (startChargeSoundEvent)
		{
			startChargeSoundEvent.Play();
		}
	}

	protected override void OnStopAttack()
	{
		base.OnStopAttack();

		// Releasing clears the loop effect and phase even for a release too short to fire.
		if (chargingFx)
		{
			chargingFx.Despawn();
			chargingFx = null;
		}

		chargingPhase = 0;

		MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsChargingHash, false);

		// Only a charge past the first stage fires: a ratio of 0.2 fires nothing, a ratio just
		// over 0.3333 is raised to 0.34, and a ratio of 1.2 is capped at 1.
		if (chargingTimer.Ratio > 0.3333f)
		{
			chargedPowerRatio = Mathf.Clamp(chargingTimer.Ratio, 0.34f, 1f);
			
			MainWeapon.Owner.animator.SetTrigger(AnimHashContainer.Instance.ChargeFireHash);
		}
	}

	protected override void OnStuck()
	{
		base.OnStuck();
		
		// Clears a queued charge-fire trigger so an interrupted release does not fire later.
		MainWeapon.Owner.animator.ResetTrigger(AnimHashContainer.Instance.ChargeFireHash);
	}

	protected override void BeginWeaponSkillFireAnimation()
	{
		base.BeginWeaponSkillFireAnimation();
		
		sharedTargetInSwing.Clear();
		CreateAttack(chargedPowerRatio, MainWeapon.Owner.shoulder.swingPoint.position, MainWeapon.Owner.shoulder.swingPoint.eulerAngles, sharedTargetInSwing, chargedPowerRatio);

		chargeCounterTimer.SetTimer(0f);
		chargeCounter = true;
		
		if (startAttackSoundEvent)
		{
			startAttackSoundEvent.Play();
		}
		
		// Paired with the += 2 in EndWeaponSkillFireAnimation; the base flag guard keeps each side
		// to once per fire.
		MainWeapon.Owner.UnitAvatar.steeringSpeed -= 2f;
	}

	protected override void EndWeaponSkillFireAnimation()
	{
		base.EndWeaponSkillFireAnimation();
		
		MainWeapon.Owner.UnitAvatar.steeringSpeed += 2f;
	}

	private void CreateAttack(float chargedPower, Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget, float attackDashScale)
	{
		var entityShoulderHeight = MainWeapon.Entity.wieldEntity.shoulderPosition.y;
		var shoulderPosition = position - new Vector3(0f, entityShoulderHeight, 0f);
		var shoulderToAimCursorDirection = (Vector3) (MainWeapon.AimedPosition - new Vector2(0f, entityShoulderHeight));

		if (attackDashScale > 0f && chargeAttackFxPrefabByDirection.Length > 0)
		{
			// Picks a direction effect by cutting the circle into equal slices centred on 0
			// degrees; with 8 prefabs the step is 45, so a z of 350 becomes 372.5, index 8, which
			// wraps to 0.
			var angleStep = 360f / chargeAttackFxPrefabByDirection.Length;
			var specificAngle = rotation.z + angleStep * 0.5f;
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
		
		var weaponDamage = MainWeapon.RequestDamage();
		var critical = 0f;

		float bonus = MainWeapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus);
		// Flooring bonus at -100 keeps the product from dropping below minus the weapon damage;
		// weapon damage 20 with bonus 50 gives 10.
		if (bonus < -100f)
			bonus = -100f;
		var damage = weaponDamage * bonus * 0.01f;
	}
}
