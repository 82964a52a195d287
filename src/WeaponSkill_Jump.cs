/*
 * Turns the axe skill into a leap: the skill animation spends rage, speeds up the avatar and locks
 * it into input-driven movement, and landing ends the boost and queues a ground attack. OnGrounded
 * sets jumpAttackChecker and LateUpdate performs the attack, while OnBeginFalling cancels a queued
 * attack. isJumpUp makes the speed boost come off once, by landing or by the end of the skill
 * animation, whichever comes first.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponSkill_Jump : WeaponSkill
{
	[Header("Jump Skill")]
	[SerializeField] private float jumpMoveSpeedBonus = 0.5f;

	[Space(10f)]
	[SerializeField] private NewWeaponFireData jumpAttackFireData;

	private bool isJumpUp = false;
	private bool jumpAttackChecker = false;

	private NewWeapon_Axe axe;

	private List<CombatBehaviour> sharedTargets = new List<CombatBehaviour>();

	private void LateUpdate()
	{
		if (jumpAttackChecker)
		{
			jumpAttackChecker = false;

			UnitAvatar avatar = MainWeapon.Owner.UnitAvatar;
			// Uses the avatar's position at the time of LateUpdate, after landing.
			CreateAttack(avatar.transform.position);
		}
	}

	public override void SetMainWeapon(NewWeapon mainWeapon)
	{
		base.SetMainWeapon(mainWeapon);
		axe = MainWeapon.GetComponent<NewWeapon_Axe>();
	}

	protected override void OnActivated()
	{
		base.OnActivated();
	}

	protected override void OnDeactivated()
	{
		base.OnDeactivated();
	}


	protected override void OnStartAttack()
	{
		if (IsActivateSkill)
			return;

		if (MainWeapon.Owner.IsAttacking)
			return;

		base.OnStartAttack();

		// The skill animation flag is set only while the axe's rage value is not negative.
		if (axe.RageValue >= 0f)
		{
			MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.SkillAttackHash, true);
		}
	}

	protected override void BeginWeaponSkillAnimation()
	{
		base.BeginWeaponSkillAnimation();

		isJumpUp = true;
		axe.UseRageValue(0.35f);
		
		var avatar = MainWeapon.Owner.UnitAvatar;
		avatar.steeringSpeed -= 5f;
		// Forces aim one unit ahead along the facing direction.
		avatar.ForceAimToPosition(transform.position + Vector3.right * avatar.TopdownRigidbody.Direction);
		// Adds jumpMoveSpeedBonus, which landing or the skill end subtracts; a multiplier of 1
		// becomes 1.5 and returns to 1.
		avatar.NetworkmoveSpeedMultiplier = avatar.moveSpeedMultiplier + jumpMoveSpeedBonus;
		avatar.CanMove = false;
		avatar.forceMoveByInput.SetValue(true);
	}

	protected override void EndWeaponSkillAnimation()
	{
		if((IsActivateSkill == false))
			return;

		UnitAvatar avatar = MainWeapon.Owner.UnitAvatar;
		
		if (isJumpUp)
		{
			isJumpUp = false;
			
			avatar.NetworkmoveSpeedMultiplier = avatar.moveSpeedMultiplier - jumpMoveSpeedBonus;
			avatar.forceMoveByInput.SetValue(false);
			
			MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.SkillAttackHash, false);
		}

		base.EndWeaponSkillAnimation();
	}

	protected override void EndWeaponSkillFireAnimation()
	{
		base.EndWeaponSkillFireAnimation();

		// Restores steering and movement only while the skill animation is still active.
		if ((IsActivateSkill == false))
			return;

		UnitAvatar avatar = MainWeapon.Owner.UnitAvatar;
		avatar.steeringSpeed += 5f;
		avatar.CanMove = true;
	}

	private void OnGrounded()
	{
		if (isJumpUp == false)
			return;
		
		isJumpUp = false;

		jumpAttackChecker = true;
		
		UnitAvatar avatar = MainWeapon.Owner.UnitAvatar;
		avatar.NetworkmoveSpeedMultiplier = avatar.moveSpeedMultiplier - jumpMoveSpeedBonus;
		avatar.forceMoveByInput.SetValue(false);
		
		MainWeapon.Owner.animator.SetBool(AnimHashContainer.Instance.SkillAttackHash, false);
	}

	private void CreateAttack(Vector3 position)
	{
		var weaponDamage = MainWeapon.RequestDamage();
		var critical = 0f;

		float bonus = MainWeapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus);
		if (bonus < -100f)
			bonus = -100f;
		var damage = weaponDamage * bonus * 0.01f;
		
		// Shakes the camera at the skill's position on each landing attack.
		GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.1f, 0.5f, 1f);
	}

	private void OnBeginFalling()
	{
		if (jumpAttackChecker)
			jumpAttackChecker = false;
	}
}
