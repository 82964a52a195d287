/*
 * Guard smite charm: the first successful guard, from the avatar or a sub-shield, adds the level's
 * weapon damage bonus, plays a sound, attaches an fx to the avatar and opens an effect HUD. The
 * bonus ends on the avatar's next hit on a unit, when the 2.5 s timer in OnUpdate runs out, or
 * when the effect is disabled, and DisableGuardSmite undoes all of it in one place.
 */
using FMODUnity;
using UnityEngine;

public class Charm_GuardSmite : Charm_Basic
{
	protected override void OnUpdate()
	{
		base.OnUpdate();
		// The timer only advances while the smite is active, and it was reset to zero when the
		// smite started.
		bool shouldDisable = this.isGuardSmiteActivated && this.guardSmiteTimer.Update(Time.deltaTime);
		if (shouldDisable)
		{
			this.DisableGuardSmite();
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string str;
		if (!showAllLevel)
		{
			int bonus = this.damageBonusByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp);
			str = bonus.ToString();
		}
		else
		{
			int bonus = this.damageBonusByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp);
			str = bonus.ToString() + "→" + this.damageBonusByLevel.SafeRandomAccess(this.maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("DAMAGE", str, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		this.NetworkAvatar.OnAttackUnit += this.OnAttackTarget;
		this.NetworkAvatar.OnGuardSucceeded += this.ApplyGuardSmite;
		this.NetworkAvatar.OnAddSubShield += this.OnAddSubShield;
		this.NetworkAvatar.OnRemoveSubShield += this.OnRemoveSubShield;
		foreach (UnitSubShield unitSubShield in this.NetworkAvatar.subShieldList)
		{
			unitSubShield.OnGuardSucceeded += this.ApplyGuardSmite_SubShield;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		this.DisableGuardSmite();
		this.NetworkAvatar.OnAttackUnit -= this.OnAttackTarget;
		this.NetworkAvatar.OnGuardSucceeded -= this.ApplyGuardSmite;
		this.NetworkAvatar.OnAddSubShield -= this.OnAddSubShield;
		this.NetworkAvatar.OnRemoveSubShield -= this.OnRemoveSubShield;
		foreach (UnitSubShield unitSubShield in this.NetworkAvatar.subShieldList)
		{
			unitSubShield.OnGuardSucceeded -= this.ApplyGuardSmite_SubShield;
		}
	}

	private void ApplyGuardSmite(DamageInstance damage, bool perfectGuard)
	{
		bool alreadyActivated = this.isGuardSmiteActivated;
		// Guards while already active are ignored and do not restart the 2.5 s window.
		if (!alreadyActivated)
		{
			this.isGuardSmiteActivated = true;
			this.guardSmiteTimer.SetTimer(0f);
			int idx = this.CurrentLevelToIdx();
			// The exact amount added is kept so removal subtracts the same value even if the level
			// changes meanwhile.
			this.added = this.damageBonusByLevel[idx];
			this.NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, this.added);
			bool hasCreateSound = this.smiteCreateSoundEvent;
			if (hasCreateSound)
			{
				this.smiteCreateSoundEvent.Play();
			}
			bool hasFxInstance = this.fxInstance;
			if (hasFxInstance)
			{
				// Despawns any leftover fx first so only one smite fx follows the avatar.
				this.fxInstance.Despawn();
			}
			this.fxInstance = SpriteFx.Pool.Spawn(this.smiteFxPrefab, this.NetworkAvatar.transform.position, null);
			this.fxInstance.SetParent(this.NetworkAvatar.transform);
			bool hasHudId = this.smiteStateHUD_ID != null;
			if (hasHudId)
			{
				// The HUD key is the charm's HUD id plus a suffix, matching the key
				// DisableGuardSmite destroys.
				this.NetworkAvatar.CreateEffectHUD(this.smiteStateHUD_ID, this.GetCharmHUDID() + "_SmiteState");
			}
		}
	}

	private void ApplyGuardSmite_SubShield(DamageInstance damage, UnitSubShield subShield)
	{
		// Sub-shield guards count as non-perfect guards; ApplyGuardSmite does not read that flag.
		this.ApplyGuardSmite(damage, false);
	}

	private void DisableGuardSmite()
	{
		bool notActivated = !this.isGuardSmiteActivated;
		// Returns early when inactive, so the unconditional calls from OnAttackTarget and
		// OnDisabledEffect change nothing then.
		if (!notActivated)
		{
			this.NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, -this.added);
			this.added = 0;
			this.isGuardSmiteActivated = false;
			bool hasFxInstance = this.fxInstance;
			if (hasFxInstance)
			{
				this.fxInstance.Despawn();
				this.fxInstance = null;
			}
			this.NetworkAvatar.DestroyEffectHUD(this.GetCharmHUDID() + "_SmiteState");
		}
	}

	private void OnAttackTarget(UnitAvatar target, DamageInstance damage)
	{
		bool isActivated = this.isGuardSmiteActivated;
		if (isActivated)
		{
			bool hasAttackSound = this.smiteAttackSoundEvent;
			if (hasAttackSound)
			{
				this.smiteAttackSoundEvent.Play();
			}
			bool hasHitFx = this.hitFxPrefab;
			if (hasHitFx)
			{
				SpriteFx.Pool.Spawn(this.hitFxPrefab, target.transform.position, null).SetBodyYPos(0.4f);
			}
		}
		// Any hit on a unit ends the smite, whether or not the hit played the smite sound and fx.
		this.DisableGuardSmite();
	}

	private void OnAddSubShield(UnitSubShield shield)
	{
		shield.OnGuardSucceeded += this.ApplyGuardSmite_SubShield;
	}

	private void OnRemoveSubShield(UnitSubShield shield)
	{
		shield.OnGuardSucceeded -= this.ApplyGuardSmite_SubShield;
	}

	public GameObject smiteFxPrefab;

	public GameObject hitFxPrefab;

	private SpriteFx fxInstance;

	public int[] damageBonusByLevel = new int[0];

	public UI_EffectHUD_Basic smiteStateHUDPrefab;

	public StudioEventEmitter smiteCreateSoundEvent;

	public StudioEventEmitter smiteAttackSoundEvent;

	private Timer guardSmiteTimer = new Timer(2.5f);

	[Header("smiteState HUD")]
	public string smiteStateHUD_ID;

	private int added;

	private bool isGuardSmiteActivated;
}
