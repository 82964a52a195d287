/*
 * Sword-and-shield variant that raises a 40-degree guard aimed at 180 during each attack animation
 * outside sub-actions and drops it at the end. The swing id comes from the owner's begin-attack
 * event, and only swing 0 passes true for instantiateEvenPerfect.
 */
using UnityEngine;

public class Weapon_SwordAndShield_BackShield : Weapon_SwordAndShield
{
	private int currentAttackIdx;

	protected override void OnActivate()
	{
		base.OnActivate();
		Owner.OnBeginAttackAnimation += OnBeginAttackAnimation;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		Owner.OnBeginAttackAnimation -= OnBeginAttackAnimation;
		// Resets the swing id so the next activation starts from swing 0.
		currentAttackIdx = 0;
	}

	public override void BeginAttackAnimation()
	{
		base.BeginAttackAnimation();
		if (Owner.IsDoingSubAction)
		{
			return;
		}
		// Uses the swing id last reported through OnBeginAttackAnimation.
		bool instantiateEvenPerfect = currentAttackIdx == 0;
		Avatar.ActivateGuard(40f, instantiateEvenPerfect, 0f);
		Avatar.ActivateGuardCustomAim(180f);
	}

	public override void EndAttackAnimation()
	{
		base.EndAttackAnimation();
		if (!Owner.IsDoingSubAction)
		{
			Avatar.InactivateGuard();
		}
	}

	private void OnBeginAttackAnimation(int swingId)
	{
		currentAttackIdx = swingId;
	}
}
