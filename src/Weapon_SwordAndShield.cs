/*
 * Sword-and-shield weapon that adds its guard angle and perfect-guard time to the avatar's totals
 * while it is active.
 */
using UnityEngine;

public class Weapon_SwordAndShield : WeaponBasic
{
	[Header("Guard")]
	public float guardDefenseAngle = 130f;

	public float guardPower = 44f;

	public float guardRestoreSpeed = 10f;

	public float perfectGuardTime = 0.11f;

	[Space(5f)]
	public Color barColor = Color.green;

	public Color barColor_CanSweep = Color.cyan;

	protected override void OnActivate()
	{
		base.OnActivate();
		UnitAvatar avatar = Avatar;
		// Example: an avatar with a guard angle of 0 reads 130 while this weapon is active.
		avatar.NetworkguardAngle += guardDefenseAngle;
		Avatar.perfectGuardTime += perfectGuardTime;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		UnitAvatar avatar = Avatar;
		// Subtracts the same amounts that OnActivate added. Changing the fields while the weapon
		// is active would leave the avatar's totals off.
		avatar.NetworkguardAngle -= guardDefenseAngle;
		Avatar.perfectGuardTime -= perfectGuardTime;
	}
}
