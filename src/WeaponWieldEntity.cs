/*
 * Asset that holds how a weapon type is wielded: its animator controller, shoulder offset,
 * movement while attacking, and swing counts. It only stores values for other code to read.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Weapon Wield Data", menuName = "Weapon Wield")]
public class WeaponWieldEntity : ScriptableObject
{
	public int id;

	public LocalizedString aName = new LocalizedString("WeaponWieldType_");

	public EWeaponType weaponType;

	public EWieldType wieldType;

	public RuntimeAnimatorController wieldingController;

	public bool alwaysInFrontOfBody;

	public Vector3 shoulderPosition = new Vector3(0.125f, 0.333f);

	[Header("공격중 이동속도 (0~2)")]
	public EControlTypeWhenAttacking speedWhenAttacking;

	/// <summary>
	/// The Inspector limits this value to the range 0.1 to 2.
	/// </summary>
	[Range(0.1f, 2f)]
	public float attackingSpeedRatio = 1f;

	public bool allowInputBufferOnLastSwing;

	[Header("Swing Only")]
	public int countOfSwingAction = 3;

	public int dashAttackIdx = 3;

	public float attackWeightPerSwing = 0.33f;

	[Header("Trigger Only")]
	public bool fireRecoilAnimation;
}
