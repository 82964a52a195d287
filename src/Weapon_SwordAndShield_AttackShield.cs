/*
 * Sword-and-shield variant that raises a 190-degree guard for each attack animation outside
 * sub-actions and drops it when the animation ends. While active, it also subscribes an OnDodge
 * handler to the avatar, and that handler's body is empty.
 */
using UnityEngine;

public class Weapon_SwordAndShield_AttackShield : Weapon_SwordAndShield
{
	protected override void OnActivate()
	{
		base.OnActivate();
		Avatar.OnDodge += OnDodge;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		Avatar.OnDodge -= OnDodge;
	}

	public override void BeginAttackAnimation()
	{
		base.BeginAttackAnimation();
		if (!Owner.IsDoingSubAction)
		{
			Avatar.ActivateGuard(190f, true, 0f);
		}
	}

	public override void EndAttackAnimation()
	{
		base.EndAttackAnimation();
		if (!Owner.IsDoingSubAction)
		{
			Avatar.InactivateGuard();
		}
	}

	private void OnDodge()
	{
	}
}
