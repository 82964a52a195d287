/*
 * Great sword that fills a rage meter from attacks that land and from damage taken, clamped to the
 * range 0 to rageValueMax. CanRageAttack becomes true once rage reaches rageAttackNeedValue, and
 * UseRageValue spends that amount. While active, it subscribes to the avatar's server-side damage
 * event and keeps a world-space bar that shows rage, with a different colour once a rage attack is
 * ready.
 */
using UnityEngine;

public class Weapon_GreatSword : WeaponBasic
{
	public bool RageValueEnable { get; protected set; } = true;


	[Header("GreatSword")]
	public int rageAttackNeedValue = 50;

	public int rageGainByAttack = 10;

	public float rageValueMax = 50f;

	private float rageValue;

	[Header("Rage Bar")]
	public UI_SubBar_GreatSword rageBarPrefab;

	private UI_SubBar_GreatSword rageValueBar;

	public Color rageValueBarColor;

	public Color rageValueBarMaxColor;

	/// <summary>
	/// CreateAttack sets this flag and the first hit reported afterwards clears it, so one attack
	/// gains rage only once, however many victims it hits.
	/// </summary>
	private bool rageValueChecker = true;

	/// <summary>
	/// Example with the defaults: at 10 rage per attack, five attacks that land reach the 50
	/// needed.
	/// </summary>
	public bool CanRageAttack => rageValue >= (float)rageAttackNeedValue;

	public float RageRatio => rageValue / rageValueMax;

	protected virtual void Update()
	{
		if (rageValueBar != null)
		{
			rageValueBar.transform.position = Avatar.transform.position;
			rageValueBar.UpdateValue(rageValue, rageValueMax);
			rageValueBar.SetBarColor(CanRageAttack ? rageValueBarMaxColor : rageValueBarColor);
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Avatar.OnDamagedServerside += OnHit;
		if (rageValueBar == null)
		{
			rageValueBar = Object.Instantiate(rageBarPrefab, Avatar.transform.position, Quaternion.identity, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform);
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		Avatar.OnDamagedServerside -= OnHit;
		if (rageValueBar != null)
		{
			Object.Destroy(rageValueBar.gameObject);
			rageValueBar = null;
		}
	}

	/// <summary>
	/// Also destroys the bar when the weapon is destroyed while the bar still exists.
	/// </summary>
	private void OnDestroy()
	{
		if (rageValueBar != null)
		{
			Object.Destroy(rageValueBar.gameObject);
			rageValueBar = null;
		}
	}

	private void OnHit(DamageInstance damage)
	{
		// Damage taken during a sub-action, or with no owner, adds no rage. Otherwise each hit
		// adds 7.
		if (!Owner || Owner.IsDoingSubAction)
		{
			return;
		}
		AddRageValue(7f);
	}

	public override void OnAttack_Basic(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		base.OnAttack_Basic(victim, damage, projectile);
		if (rageValueChecker)
		{
			rageValueChecker = false;
			AddRageValue(rageGainByAttack);
		}
	}

	public override void OnAttack_Dash(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		base.OnAttack_Dash(victim, damage, projectile);
		if (rageValueChecker)
		{
			rageValueChecker = false;
			AddRageValue(rageGainByAttack);
		}
	}

	protected override void CreateAttack(int fireId, Vector3 position, System.Collections.Generic.List<CombatBehaviour> sharedTarget, float attackDashScale, float damageMult = 1f)
	{
		rageValueChecker = true;
		base.CreateAttack(fireId, position, sharedTarget, attackDashScale, damageMult);
	}

	/// <summary>
	/// RageValueEnable blocks only gains; UseRageValue and SetRageValue still change the value.
	/// </summary>
	public void AddRageValue(float value)
	{
		if (RageValueEnable)
		{
			rageValue += value;
			rageValue = Mathf.Clamp(rageValue, 0f, rageValueMax);
		}
	}

	public void UseRageValue(float value)
	{
		rageValue -= value;
		rageValue = Mathf.Clamp(rageValue, 0f, rageValueMax);
	}

	public void SetRageValue(float value)
	{
		rageValue = value;
		rageValue = Mathf.Clamp(rageValue, 0f, rageValueMax);
	}

	public void UseRageValue()
	{
		UseRageValue(rageAttackNeedValue);
	}

	public void EnableRageValue()
	{
		RageValueEnable = true;
	}

	public void DisableRangeValue()
	{
		RageValueEnable = false;
	}
}
