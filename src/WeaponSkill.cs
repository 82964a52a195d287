/*
 * Provides the base for a weapon's special skill: a MonoBehaviour placed under the owning unit
 * that tracks an attack press, a skill animation and a fire animation, each as a guarded on/off
 * state. Public entry points flip a state once and then call a protected virtual hook that
 * subclasses override. SetMainWeapon must run before Equip, Unequip or any movement blocking,
 * since those reach the owner through MainWeapon.
 */
using UnityEngine;

public class WeaponSkill : MonoBehaviour
{
	public enum EBlockMoveTiming
	{
		None,
		BeginSkill,
		BeginFire,
	}

	public LocalizedString aName = new LocalizedString("WeaponSkill_XXXX_Name");
	[Header("설명")]
	public Sprite icon;
	public LocalizedString aDescription = new LocalizedString("WeaponSkill_XXXX_Description");
	/// <summary>
	/// Chooses which Begin/End pair toggles the owner's CanMove: BeginSkill uses the
	/// skill-animation pair, BeginFire the fire pair, and None neither.
	/// </summary>
	public EBlockMoveTiming blockMoveTiming = EBlockMoveTiming.BeginSkill;

	/// <summary>
	/// Guard flags that make each Begin/End animation call act once per cycle, so a repeated Begin
	/// or a stray End does not toggle CanMove twice.
	/// </summary>
	private bool isWeaponSkillActivated = false;
	private bool isWeaponSkillFired = false;

	public virtual bool CanStartSkill
	{
		get { return true; }
	}

	public bool IsAttacking
	{
		get;
		private set;
	}

	public bool IsActivateSkill
	{
		get;
		private set;
	}
	
	public NewWeapon MainWeapon
	{
		get;
		private set;
	}

	public virtual string GetEffectString(bool calculateWithWeaponDamage, int minDamage, int maxDamage)
	{
		return aDescription.ToString();
	}

	public virtual void SetMainWeapon(NewWeapon mainWeapon)
	{
		MainWeapon = mainWeapon;
	}

	public void Equip()
	{
		transform.SetParent(MainWeapon.Owner.transform);
		transform.localPosition = Vector3.zero;
		
		OnEquipped();
	}

	protected virtual void OnEquipped()
	{
	}

	public void Unequip()
	{
		// Moves the object up to the owner's parent rather than detaching it; its local position
		// is left as it was.
		transform.SetParent(MainWeapon.Owner.transform.parent);
		
		OnUnquipped();
	}

	protected virtual void OnUnquipped()
	{
	}

	public void Destroy()
	{
		Destroy(gameObject);
	}

	public void Activate()
	{
		gameObject.SetActive(true);
		
		OnActivated();
	}

	protected virtual void OnActivated()
	{
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
		
		OnDeactivated();
	}

	protected virtual void OnDeactivated()
	{
	}

	public void Stuck()
	{
		// Ends fire first, then the skill animation, then the attack press, so each held state is
		// released and CanMove restored before OnStuck runs.
		DoEndWeaponSkillFireAnimation();
		DoEndWeaponSkillAnimation();
		StopAttack();
		
		OnStuck();
	}

	protected virtual void OnStuck()
	{
	}

	public void StartAttack()
	{
		// A refused start calls OnFailedStart and leaves IsAttacking unchanged.
		if (CanStartSkill == false)
		{
			OnFailedStart();
			return;
		}

		// Repeated StartAttack calls while already attacking do nothing, so OnStartAttack runs
		// once per press; StopAttack mirrors this.
		if (IsAttacking == false)
		{
			IsAttacking = true;
			
			OnStartAttack();
		}
	}

	protected virtual void OnFailedStart()
	{
	}

	protected virtual void OnStartAttack()
	{
	}
	
	public void StopAttack()
	{
		if (IsAttacking)
		{
			IsAttacking = false;
			
			OnStopAttack();
		}
	}

	protected virtual void OnStopAttack()
	{
	}

	public void DoBeginWeaponSkillAnimation()
	{
		if (isWeaponSkillActivated == false)
		{
			isWeaponSkillActivated = true;

			if (blockMoveTiming == EBlockMoveTiming.BeginSkill)
				MainWeapon.Owner.UnitAvatar.CanMove = false;
			
			BeginWeaponSkillAnimation();
		}
	}

	public void DoEndWeaponSkillAnimation()
	{
		if (isWeaponSkillActivated)
		{
			isWeaponSkillActivated = false;
			
			if (blockMoveTiming == EBlockMoveTiming.BeginSkill)
				MainWeapon.Owner.UnitAvatar.CanMove = true;
			
			EndWeaponSkillAnimation();
		}
	}

	public void DoBeginWeaponSkillFireAnimation()
	{
		if (isWeaponSkillFired == false)
		{
			isWeaponSkillFired = true;
			
			if (blockMoveTiming == EBlockMoveTiming.BeginFire)
				MainWeapon.Owner.UnitAvatar.CanMove = false;
			
			BeginWeaponSkillFireAnimation();
		}
	}

	public void DoEndWeaponSkillFireAnimation()
	{
		if (isWeaponSkillFired)
		{
			isWeaponSkillFired = false;
			
			if (blockMoveTiming == EBlockMoveTiming.BeginFire)
				MainWeapon.Owner.UnitAvatar.CanMove = true;
			
			EndWeaponSkillFireAnimation();
		}
	}

	protected virtual void BeginWeaponSkillAnimation()
	{
		IsActivateSkill = true;
	}

	protected virtual void EndWeaponSkillAnimation()
	{
		IsActivateSkill = false;
	}

	protected virtual void BeginWeaponSkillFireAnimation()
	{
	}

	protected virtual void EndWeaponSkillFireAnimation()
	{
	}
}
