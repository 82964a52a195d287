/*
 * Spends the dagger's accumulated attack stack on a skill strike: starting the attack takes the
 * stack from NewWeapon_Dagger, sets it to zero and adds a stack-dependent critical bonus for the
 * length of the skill animation. When the fire animation begins, the stored stack picks the sound
 * and the stamp effect. The stack is kept in curAttackStack and the critical amount in added so
 * the end of the skill undoes exactly what the start applied.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponSkill_DaggerFury : WeaponSkill
{
	public List<NewWeaponFireData> furyFireDatas = new List<NewWeaponFireData>();
	public List<FMODUnity.StudioEventEmitter> fireSoundEvents = new List<FMODUnity.StudioEventEmitter>();

	[SerializeField] private GameObject normalFuryFxPrefab;
	[SerializeField] private GameObject stackFuryFxPrefab;
	[SerializeField] private GameObject stackLimitFuryFxPrefab;
	[SerializeField] private GameObject parryFuryFxPrefab;

	[Header("Critical")]
	public List<int> criticalBonusList = new List<int>();

	private NewWeapon_Dagger dagger;
	private int curAttackStack = 0;

	private List<CombatBehaviour> sharedTargetInSwing = new List<CombatBehaviour>();

	public override void SetMainWeapon(NewWeapon mainWeapon)
	{
		base.SetMainWeapon(mainWeapon);

		dagger = MainWeapon.GetComponent<NewWeapon_Dagger>();
	}

	protected override void OnDeactivated()
	{
		base.OnDeactivated();

		MainWeapon.Owner.animator.ResetTrigger(AnimHashContainer.Instance.SkillAttackHash);
	}

	protected override void OnStuck()
	{
		base.OnStuck();
		
		MainWeapon.Owner.animator.ResetTrigger(AnimHashContainer.Instance.SkillAttackHash);
	}

	protected override void OnStartAttack()
	{
		// Ignored while the skill animation is still running, and checked before base so no hook
		// work happens.
		if (IsActivateSkill)
			return;

		base.OnStartAttack();
		
		// If the owner is already attacking, nothing triggers and the dagger's stack is kept.
		if (MainWeapon.Owner.IsAttacking)
			return;
		
		MainWeapon.Owner.animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
		MainWeapon.Owner.animator.SetTrigger(AnimHashContainer.Instance.SkillAttackHash);

		curAttackStack = dagger.curDaggerAttackStack;
		dagger.curDaggerAttackStack = 0;

		// Looked up with the Clamp access type and stored in the field so EndWeaponSkillAnimation
		// subtracts the same amount even if criticalBonusList changes.
		added = criticalBonusList.SafeRandomAccess(curAttackStack, ArrayExtensions.ERandomAccessType.Clamp);
		MainWeapon.Owner.UnitAvatar.AddCustomStat(ECustomStat.Critical, added);
	}
	
	int added = 0;

	protected override void BeginWeaponSkillAnimation()
	{
		base.BeginWeaponSkillAnimation();
		MainWeapon.Owner.UnitAvatar.steeringSpeed -= 2f;
	}

	protected override void EndWeaponSkillAnimation()
	{
		// Undoes steering and critical only when BeginWeaponSkillAnimation ran; the base End then
		// sets IsActivateSkill false, which blocks a second undo.
		if(IsActivateSkill == false)
			return;

		MainWeapon.Owner.UnitAvatar.steeringSpeed += 2f;
		MainWeapon.Owner.UnitAvatar.AddCustomStat(ECustomStat.Critical, -added);

		base.EndWeaponSkillAnimation();
	}

	protected override void BeginWeaponSkillFireAnimation()
	{
		base.BeginWeaponSkillFireAnimation();
		
		sharedTargetInSwing.Clear();
		CreateAttack(MainWeapon.Owner.shoulder.swingPoint.position, MainWeapon.Owner.shoulder.swingPoint.eulerAngles, sharedTargetInSwing);
	}

	protected override void EndWeaponSkillFireAnimation()
	{
		base.EndWeaponSkillFireAnimation();
	}

	private void CreateAttack(Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget)
	{
		var entityShoulderHeight = MainWeapon.Entity.wieldEntity.shoulderPosition.y;
		var shoulderPosition = position - new Vector3(0f, entityShoulderHeight, 0f);
		var shoulderToAimCursorDirection = (Vector3) (MainWeapon.AimedPosition - new Vector2(0f, entityShoulderHeight));

		var weaponDamage = MainWeapon.RequestDamage();
		var critical = 0f;

		float bonus = MainWeapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus);
		if (bonus < -100f)
			bonus = -100f;
		var damage = weaponDamage * bonus * 0.01f;

		int index = curAttackStack;
		// Caps the index at the last fire data entry; with 3 entries a stack of 5 uses index 2.
		if (index >= furyFireDatas.Count)
		{
			index = furyFireDatas.Count - 1;
		}
		
		if(index < fireSoundEvents.Count)
			fireSoundEvents[index].Play();
		
		var furyFxPrefab = normalFuryFxPrefab;
		// Checks run from the highest stack down, so if maxDaggerAttackStack equals
		// daggerNormalAttackStackLimit the parry effect wins; a stack of zero keeps the normal
		// effect.
		if (curAttackStack == dagger.maxDaggerAttackStack)
		{
			furyFxPrefab = parryFuryFxPrefab;
		}
		else if (curAttackStack == dagger.daggerNormalAttackStackLimit)
		{
			furyFxPrefab = stackLimitFuryFxPrefab;
		}
		else if (curAttackStack > 0)
		{
			furyFxPrefab = stackFuryFxPrefab;
		}

		if (furyFxPrefab)
		{
			var stampFx = SpriteFx.Pool.Spawn(furyFxPrefab, shoulderPosition, null);

			stampFx.SetRotation(new Vector3(0f, 0f, rotation.z));

			stampFx.SetParent(MainWeapon.Owner.UnitAvatar.transform);
			
			var scale = stampFx.transform.localScale;
			// Mirrors x by the facing direction and grows with WeaponRange; a range stat of 20
			// gives a factor of 1.2.
			scale.x *= MainWeapon.Owner.UnitAvatar.TopdownRigidbody.Direction;
			scale *= 1f + (MainWeapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100f);
			stampFx.SetScale(scale);
		}
	}
}
