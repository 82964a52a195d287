/*
 * Turns the weapon skill into a guard: activating widens the avatar's guard angle and
 * perfect-guard window, the skill animation raises and drops the guard, and the attack press
 * drives the blocking animation flag. A release is held back until a short minimum block time has
 * passed, and Update finishes a buffered release once minBlockingTimer completes while the guard
 * is up.
 */
using FMODUnity;
using UnityEngine;

public class WeaponSkill_Blocking : WeaponSkill
{
	public enum EBlockingType
	{
		Parrying,
		Defense,
		ParryingAndDefense
	}

	[Header("Blocking")]
	public float guardDefenseAngle = 160f;
	public float guardPower = 150f;
	public float guardRestoreSpeed = 40f;
	public float perfectGuardTime = 0.2f;
	public StudioEventEmitter startGuardSoundEvent;
	
	private UnitAvatar avatar;
	/// <summary>
	/// Minimum time a block stays shown; an OnStopAttack before it finishes only sets
	/// stopBlockingBuffer.
	/// </summary>
	private Timer minBlockingTimer = new Timer(0.25f, false, false);
	private bool stopBlockingBuffer = false;

	public override bool CanStartSkill
	{
		get { return false; }
	}

	public bool IsBlocking
	{
		get { return avatar != null && avatar.isGuardEnabled; }
	}

	protected virtual void Update()
	{
		if (IsBlocking)
		{
			if (minBlockingTimer.Update(Time.deltaTime))
			{
				if (stopBlockingBuffer)
				{
					TrulyStopAttack();
					stopBlockingBuffer = false;
				}
			}
		}
	}

	protected override void OnEquipped()
	{
		base.OnEquipped();

		avatar = MainWeapon.Owner.UnitAvatar;
	}
	
	protected override void OnUnquipped()
	{
		base.OnUnquipped();
		
		avatar = null;
	}

	protected override void OnActivated()
	{
		base.OnActivated();

		// Adds guardDefenseAngle and perfectGuardTime that OnDeactivated subtracts, so activation
		// and deactivation must pair up or the avatar's values drift.
		avatar.NetworkguardAngle = avatar.guardAngle + guardDefenseAngle;
		avatar.perfectGuardTime += perfectGuardTime;
	}

	protected override void OnDeactivated()
	{
		base.OnDeactivated();

		avatar.NetworkguardAngle = avatar.guardAngle - guardDefenseAngle;
		avatar.perfectGuardTime -= perfectGuardTime;
	}

	protected override void OnStartAttack()
	{
		base.OnStartAttack();

		MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsBlockingHash, true);

		// The timer and buffer reset only when no guard is already up, so a press during an active
		// guard keeps the running minimum time.
		if (avatar.isGuardEnabled == false)
		{
			stopBlockingBuffer = false;
			minBlockingTimer.SetTimer(0f);
		}
	}
	
	protected override void OnStopAttack()
	{
		base.OnStopAttack();

		if (minBlockingTimer.Check())
		{
			TrulyStopAttack();
		}
		else
		{
			stopBlockingBuffer = true;
		}
	}

	protected virtual void TrulyStopAttack()
	{
		MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsBlockingHash, false);
	}
	
	protected virtual void EndBlocking()
	{
		avatar.InactivateGuard();
	}

	protected override void BeginWeaponSkillAnimation()
	{
		base.BeginWeaponSkillAnimation();
		// The guard raised here is dropped in EndWeaponSkillAnimation through EndBlocking, which
		// subclasses can override to keep it up.
		avatar.ActivateGuard(190f, true, 0f);
		
		if (startGuardSoundEvent)
		{
			startGuardSoundEvent.Play();
		}
	}
	
	protected override void EndWeaponSkillAnimation()
	{
		base.EndWeaponSkillAnimation();
		
		EndBlocking();
	}
}
