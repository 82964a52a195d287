/*
 * Drives one equippable weapon: it attaches to a WeaponController's shoulder, tracks attack input
 * and animation flags, rolls damage and hands fire data to an overridable attack hook.
 * ConnectEntity must come first and Equip second, because the HUD id reads Entity and Activate and
 * the HUD read Owner; Unequip undoes them in reverse. Damage flows from the base range through
 * flat and percent bonuses, then avatar custom stats, into CreateAttack, which also uses the
 * AimedPosition stored by Aim. Subclasses add behaviour through the empty virtual On* hooks rather
 * than by replacing the public entry points.
 */
using Cysharp.Threading.Tasks;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponBasic : MonoBehaviour, IWeapon, ITooltip, IAimable
{
	/// <summary>
	/// Records the last sorting order written per body. None is the starting state, so the first
	/// Front or Behind call always writes.
	/// </summary>
	private enum EWeaponOrderType
	{
		None,
		Front,
		Behind
	}
	[Header("Sub Action")]
	public WeaponSkillSubAction subActionPrefab;
	protected bool isLockSubAction;
	[Header("Unique Effect")]
	public bool hasUniqueEffect;
    /// <summary>
    /// Filled lazily by the WeaponUniqueEffectInformation property and then reused.
    /// </summary>
    private WeaponUniqueEffectInformation cachedUniqueEffectInformation = null;
	public LocalizedString uniqueEffectName = new LocalizedString("WeaponUniqueEffect_???_Name");
	public LocalizedString uniqueEffectDescription = new LocalizedString("WeaponUniqueEffect_???_Description");
	[Header("Effect Icon")]
	public UI_EffectHUD_Basic effectHUDPrefab;
	public string effectHUD_ID = "";
	[Header("Body")]
	public NewWeaponBody[] weaponBodies = System.Array.Empty<NewWeaponBody>();
	public UnityEngine.Transform firePoint;
	public Vector2 AimedPosition
	{
		get;
		private set;
	} = Vector2.zero;
	/// <summary>
	/// Parallel to weaponBodies by index; Awake sizes it to match.
	/// </summary>
	private EWeaponOrderType[] bodyOrders = System.Array.Empty<EWeaponOrderType>();
	[Header("SubWeapon")]
	public SubWeapon subWeapon;
	public bool useSubWeaponAim = false;
	public float subWeaponAngelAimOffset = 90f;
	public float basicAttackSpeedBonus = 0f;
	[Header("Damage")]
	public float additionalMinimumDamage = 0f;
	public float additionalMinimumDamagePercent = 0f;
	public float additionalMaximumDamage = 0f;
	public float additionalMaximumDamagePercent = 0f;
	/// <summary>
	/// Base damage range that MinimumDamage and MaximumDamage scale.
	/// </summary>
	private float minimumDamage;
	private float maximumDamage;
	[Header("Fire")]
	public NewWeaponFireData[] fireDatasById = System.Array.Empty<NewWeaponFireData>();
	[Header("Status")]
	private readonly List<StatusInstance> status = new();
	[Header("Enhancement")]
    int enhancementTier = 0;
    public bool IsActivate
	{
		get;
		private set;
	}
	public bool IsAttackInput
	{
		get;
		private set;
	}
	public bool IsAttacking
	{
		get;
		private set;
	}

    public bool HasSubAction
    {
        get => subActionPrefab != null;
    }
	/// <summary>
	/// Returns null while hasUniqueEffect is false. Once built, the cached value is kept even if
	/// the flag is later cleared.
	/// </summary>
	public WeaponUniqueEffectInformation WeaponUniqueEffectInformation
	{
		get
		{
			if (cachedUniqueEffectInformation == null && hasUniqueEffect)
			{
				cachedUniqueEffectInformation = new WeaponUniqueEffectInformation()
				{
					name = uniqueEffectName,
					description = uniqueEffectDescription
				};
			}
			return cachedUniqueEffectInformation;
		}
	}

	public virtual void CreateEffectHUD() {
        Owner.UnitAvatar.CreateEffectHUD(effectHUD_ID, GetWeaponHUDID());
    }

	public void RemoveEffectHUD()
	{
        Owner.UnitAvatar.DestroyEffectHUD(GetWeaponHUDID());
	}

	public string GetWeaponHUDID()
	{
		// Keyed by entity id so that CreateEffectHUD and RemoveEffectHUD address the same HUD
		// entry; Entity must be connected.
		return $"Weapon_{Entity.id}";
	}

	public WeaponController Owner
	{
		get;
		private set;
	}
	public UnitAvatar Avatar
	{
		get
		{
			if(Owner == null) {
				return null;
			}
			return Owner.UnitAvatar;
		}
	}
	public WeaponEntity Entity
	{
		get;
		private set;
	}

	public float MinimumDamage
	{
		// The percent applies only to the base, not to the flat bonus: base 10, +2 flat, 50% gives
		// 10 + 2 + 5 = 17.
		get => minimumDamage + additionalMinimumDamage + (((minimumDamage) * additionalMinimumDamagePercent) / 100);
	}
	public float MaximumDamage
	{
		get => maximumDamage + additionalMaximumDamage + (((maximumDamage) * additionalMaximumDamagePercent) / 100);
	}
	public float CalculatedMinimumDamage
	{
		get
		{
			// FinalWeaponDamage is a percent added on top: 17 with a stat of 20 gives 20.4. This
			// needs an Owner, since Avatar is null without one.
			float bonus = MinimumDamage * Avatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			return MinimumDamage + bonus;
		}
	}
	public float CalculatedMaximumDamage
	{
		get
		{
			float bonus = MaximumDamage * Avatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			return MaximumDamage + bonus;
		}
	}
	public float AvgDamage
	{
		get
		{
			// Midpoint of the range, before the same final bonus is applied.
			float baseValue = Mathf.Lerp(MinimumDamage, MaximumDamage, 0.5f);
			float bonus = baseValue * Avatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			return baseValue + bonus;
		}
    }

	public int Quality
	{
		get => 0;
	}
	public int EnhancementTier
	{
		get => enhancementTier;
	}
    
	public int StatusCount
	{
		get => 0;
	}

    public WeaponSkill WeaponSkill {
        get {
            return null;
        }
    }

    public string Name
	{
		get
		{
			// Returns an empty name until an entity is connected.
			if(Entity == false) {
                return "";
			}
			return Entity.aName.ToString();
		}
	}
	public string Context
	{
		get
		{
			return "";
		}
	}
	
	protected virtual void Awake()
	{
        // All entries start as None, so each body's first sorting call takes effect.
        bodyOrders = new EWeaponOrderType[weaponBodies.Length];
		if(subWeapon != null) {
			subWeapon.SetMainWeapon(this);
		}
	}

	public void ConnectEntity(WeaponEntity toConnect)
	{
		// Keeps the object hidden until Activate shows it on equip.
		gameObject.SetActive(false);
		Entity = toConnect;
	}

	public void Equip(WeaponController owner)
	{
		Owner = owner;
		name = "Weapon";
		// Owner is set before this because Activate parents the weapon to Owner.shoulder and the
		// HUD goes through Owner.
		Activate();
        CreateEffectHUD();
	}

	public void Unequip() {
        // The HUD is removed while Owner is still set, because RemoveEffectHUD dereferences it;
        // Owner is cleared last.
        RemoveEffectHUD();
        Deactivate();
		transform.SetParent(null);
		Owner = null;
	}

	public void Activate()
	{
		// A repeated call does nothing, so the transform reset and OnActivate run once per
		// activation.
		if (IsActivate)
			return;

		IsActivate = true;
		gameObject.SetActive(true);
		transform.SetParent(Owner.shoulder.transform);
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;
        OnActivate();
        if(subWeapon != null) {
            subWeapon.Activate();
        }
    }

    protected virtual void OnActivate() {}

    public void Deactivate()
	{
		if (IsActivate == false)
		{
			return;
		}
		IsActivate = false;
		gameObject.SetActive(false);
		transform.SetParent(null);
		OnDeactivate();
		if (subWeapon != null)
		{
			subWeapon.Deactivate();
		}
		// Each status is removed on deactivation; the list itself keeps its entries.
		foreach (StatusInstance statusInstance in status)
		{
			statusInstance.RemoveStatus();
		}
    }

    protected virtual void OnDeactivate() {}

    public virtual void StartAttack()
	{
		IsAttackInput = true;

        // A pending client-side dash attack trigger turns the press into a dash attack, but only
        // when the owner is not already attacking. In that case neither hook runs; only
        // IsAttackInput is set.
        if (Avatar.CurrentDashModule && Avatar.CurrentDashModule.DashAttackTriggerClientside > 0) {
            if (!Owner.IsAttacking) {
				Avatar.CurrentDashModule.StopDash(true);
                OnDashAttack();
            }
        }
        else {
            OnNormalAttack();
        }
    }

    protected virtual void OnDashAttack() {}
    protected virtual void OnNormalAttack() {}

    public void StopAttack()
	{
		// OnStopAttack fires once per press, even if StopAttack is called again.
		if (IsAttackInput == false)
		{
			return;
		}

		IsAttackInput = false;
		OnStopAttack();
	}

    protected virtual void OnStopAttack() {}

    public virtual void OnCreateSubAction(WeaponSkillSubAction subAction) {}

    public virtual void OnAttack_Basic(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		if (Owner)
		{
			Owner.OnBasicAttack?.Invoke(victim, damage, projectile);
		}
	}
	public virtual void OnAttack_Dash(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		if (Owner)
		{
			Owner.OnDashAttack?.Invoke(victim, damage, projectile);
		}
	}

	public void Stuck()
	{
		StopAttack();
	}

	/// <summary>
	/// Use this when actor's aiming point is changed.
	/// </summary>
	public void Aim(Vector2 position) {
		AimedPosition = position;
    }

    #region [Attachment For Animation]
    public virtual void SetSortingOrderOfWeapon_InFrontOfOwner(int bodyIdx)
	{
		// Skips the write when the body already has this order; bodyIdx must be within
		// weaponBodies.
		if (bodyOrders[bodyIdx] != EWeaponOrderType.Front)
		{
            bodyOrders[bodyIdx] = EWeaponOrderType.Front;
			weaponBodies[bodyIdx].sortingGroup.sortingOrder = 1;
		}
	}
	public virtual void SetSortingOrderOfWeapon_BehindOwner(int bodyIdx)
	{
		if (bodyOrders[bodyIdx] != EWeaponOrderType.Behind)
		{
            bodyOrders[bodyIdx] = EWeaponOrderType.Behind;
			weaponBodies[bodyIdx].sortingGroup.sortingOrder = -1;
		}
	}
	public virtual void BeginAttackAnimation()
	{
		IsAttacking = true;
    }
	public virtual void EndAttackAnimation()
	{
		IsAttacking = false;
    }
	#endregion

	#region [Enhancement]
	public void SetEnhancement(int value) {}
	#endregion
	#region [Fire]
	
	protected NewWeaponFireData GetFireData(int id) {
		// With no entries it returns null, and CreateAttack then creates nothing. One entry serves
		// every id, and an id past the end falls back to entry 0: with 3 entries, id 5 gives [0].
		// The id must not be negative.
		if(fireDatasById.Length == 0) {
			return null;
		}
		if(fireDatasById.Length == 1) {
			return fireDatasById[0];
		}
		if(id >= fireDatasById.Length) {
			return fireDatasById[0];
		}
		return fireDatasById[id];
	}
    public virtual void Fire(int fireId, Vector3 position, List<CombatBehaviour> sharedTarget, float attackDashScale) {
        CreateAttack(fireId, position, sharedTarget, attackDashScale);
    }

    protected virtual void CreateAttack(int fireId, Vector3 position, List<CombatBehaviour> sharedTarget, float attackDashScale, float damageMult = 1f) {
        // The shoulder height is subtracted from the fire position to get the ground-level start
        // point.
        float weaponHeight = Entity.wieldEntity.shoulderPosition.y;
		
		float localHeight = 0.05f;
		float dmg = RequestDamage();
        float additionalDmg = 0f;
		float additionalWeaponDamage = Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus);
		// Clamped so the weapon bonus can at most cancel the damage, never turn it negative.
		if (additionalWeaponDamage < -100) {
            additionalWeaponDamage = -100;
		}
        additionalDmg += dmg * (additionalWeaponDamage) / 100;

        // The dash index takes precedence, and ids below countOfSwingAction get the basic bonus.
        // Example: dmg 20 with a weapon bonus of 30 and a dash bonus of 50 gives 20 + 6 + 10 = 36,
        // then times damageMult.
        if (Entity.wieldEntity.dashAttackIdx == fireId) {
            additionalDmg += dmg * (Owner.UnitAvatar.GetCustomStat(ECustomStat.DashAttackDamageBonus) / 100);
        }
		else if (Entity.wieldEntity.countOfSwingAction > fireId) {
            additionalDmg += dmg * (Owner.UnitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus) / 100);
        }
        
		NewWeaponFireData fireData = GetFireData(fireId);
        if (fireData)
		{
			Vector3 startPosition = position - new Vector3(0, weaponHeight, 0);
			// The owner's aim offset is reapplied from the start point, so the attack heads in the
			// same direction the owner aims.
			Vector3 aimedDirection = (Vector3)AimedPosition - Owner.transform.position;
			Vector3 aimedPosition = startPosition + aimedDirection;
			RequestCreateAttack(fireId, Owner, fireData, (dmg + additionalDmg) * damageMult, startPosition, aimedPosition, weaponHeight, localHeight, sharedTarget, attackDashScale);
		}
	}

	protected virtual void RequestCreateAttack(int fireId, WeaponController owner, NewWeaponFireData currentFireData, float damage, Vector3 position, Vector3 aimedPosition, float height, float localHeight, List<CombatBehaviour> sharedTarget, float attackDashScale) {
		// Camera shake happens only when attackDashScale is positive.
		if (attackDashScale > 0f) {
			GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, currentFireData.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
		}
        System.Action<CombatBehaviour, DamageInstance, ProjectileBase> behaviour = null;
		// The same dash-then-swing order as CreateAttack decides which hit callback is chosen.
		if (Entity.wieldEntity.dashAttackIdx == fireId) {
			behaviour += OnAttack_Dash;
		}
		else if (Entity.wieldEntity.countOfSwingAction > fireId) {
			behaviour += OnAttack_Basic;
		}
	}
    public float RequestDamage() {
        // A uniform roll picks a point between the calculated minimum and maximum damage.
        float rnd = UnityEngine.Random.Range(0f, 1f);
        if (rnd > 1f) {
            rnd = 1f;
        }

        return Mathf.Lerp(CalculatedMinimumDamage, CalculatedMaximumDamage, rnd);
    }
    #endregion

    #region [Status]
    public StatusInstance GetStatus(int i)
	{
		// Out-of-range indices return null instead of throwing.
		if (i < 0 || i >= status.Count)
		{
			return null;
		}
		return status[i];
	}
	#endregion

	#region [Skill]
	public int GetSubActionCount()
	{
		// Without a sub-action prefab, the count is 0 and lookups return null.
		if (subActionPrefab)
		{
			return subActionPrefab.GetMicroActionsCount();
		}
		return 0;
	}
	public MicroActionInformation GetSubAction(int idx)
	{
		if (subActionPrefab)
		{
			return subActionPrefab.GetMicroActionInformation(idx);
		}
		return null;
	}
	#endregion
}
