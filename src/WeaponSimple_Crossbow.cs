/*
 * A networked crossbow weapon: the server runs firing, magazines, reloading and special attacks,
 * and clients receive effects, sounds and ammo values to display. Input methods set firing and
 * button flags, and the server-side Update then fires one shot each time the fire-interval timer
 * expires. Each shot spends one arrow, switches to a spare magazine when the current one empties,
 * or starts a reload when none is left. Capacity, magazine count, ammo and reload state are
 * SyncVars whose hooks feed the reload bar. Custom stats on the owner's avatar are read every
 * frame, so attack speed, capacity, reload speed and arrow variants follow stat changes without
 * extra calls.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeaponSimple_Crossbow : WeaponSimple
{
	public enum EWeaponWieldType
	{
		Single,
		Dual
	}

	public enum ESpecialAttackType
	{
		FireBullet,
		FastReload,
		IceBuff
	}

	/// <summary>
	/// With Dual, each shot spawns the first two basicAttackFx entries together. Otherwise the
	/// shots cycle through the whole array.
	/// </summary>
	public EWeaponWieldType weaponWieldType;

	[Header("Fire Fx")]
	public GameObject[] basicAttackFx = new GameObject[0];

	[Header("UI")]
	public UI_ReloadBar reloadBarPrefab;

	private UI_ReloadBar reloadBar;

	/// <summary>
	/// Round-robin index into basicAttackFx for single-wield shots. It is only touched inside the
	/// client RPC, so each client keeps its own index.
	/// </summary>
	private int currentBasicAttackFxIdx;

	[Header("Magazine Capacity")]
	public int defaultMagazineCapacity = 6;

	[SyncVar(hook = "HookMagazineCapacity")]
	public int currentMagazineCapacity = 6;

	[Header("Magazine Count")]
	public int defaultMagazineCount = 1;

	/// <summary>
	/// Counts the magazine in use too. At 1 the current magazine is the last, so emptying it starts
	/// a reload rather than an instant swap.
	/// </summary>
	[SyncVar(hook = "HookMagazineCount")]
	public int remainingMagazineCount;

	[SyncVar(hook = "HookAmmoInCurrentMagazine")]
	public int ammoInCurrentMagazine;

	[Header("Reload")]
	public GameObject reloadFx;

	public float reloadTime = 2f;

	[SyncVar]
	public float reloadTimer;

	[SyncVar(hook = "HookReloading")]
	public bool isReloading;

	// Weaver-made setters of the hooked SyncVars above: on the host a change runs the hook, which keeps the reload bar current.
	public int NetworkcurrentMagazineCapacity { get => currentMagazineCapacity; set => GeneratedSyncVarSetter(value, ref currentMagazineCapacity, 256uL, HookMagazineCapacity); }
	public int NetworkremainingMagazineCount { get => remainingMagazineCount; set => GeneratedSyncVarSetter(value, ref remainingMagazineCount, 512uL, HookMagazineCount); }
	public int NetworkammoInCurrentMagazine { get => ammoInCurrentMagazine; set => GeneratedSyncVarSetter(value, ref ammoInCurrentMagazine, 1024uL, HookAmmoInCurrentMagazine); }
	public bool NetworkisReloading { get => isReloading; set => GeneratedSyncVarSetter(value, ref isReloading, 2048uL, HookReloading); }

	public FMODUnity.EventReference reloadSound;

	public FMODUnity.EventReference reloadCompleteSound;

	[Header("Animation")]
	public Trigger attackAnimationTrigger = new Trigger();

	public Animator2D_Basic crossbowAnimator;

	public bool hasReloadingAnimation;

	public bool hasIceBuffTransformAnimation;

	private bool isIceBuffTransformed;

	[Header("Special Attack")]
	public int specialAttackCost = 10;

	public ESpecialAttackType specialAttackType;

	public bool continueBonus;

	public int continueBonusCount;

	/// <summary>
	/// While count is above zero, each expiry of this timer in Update takes one step off
	/// continueBonusCount.
	/// </summary>
	public Timer continueBonusResetTimer = new Timer(1f);

	[Header("Special Attack : Fast Reload")]
	public float fastReloadSpeed = 5f;

	private bool isFastReloading;

	public FMODUnity.EventReference fastReloadSound;

	public GameObject fastReloadFx;

	[Header("Special Attack : Ice Buff")]
	public NewWeaponFireData iceArrow;

	public CharacterBuff iceBuffPrefab;

	public FMODUnity.EventReference iceBuffSound;

	public bool infiniteAmmoDuringBuff;

	public CharacterDebuff frostbiteDebuffPrefab;

	public GameObject iceBuffFxPrefab;

	public GameObject iceLoopFxObject;

	public Timer iceLoopFxTimer = new Timer(0.25f);

	/// <summary>
	/// Starts at Ratio 1 in OnInitialized, so the ice buff is ready at once. Using it sets Ratio to
	/// 0, and the server then advances the timer until Check passes again.
	/// </summary>
	public Timer iceBuffCoolDownTimer = new Timer(2f, false, false);

	public SimpleAnimator2D iceSniperTransformFxAnimator;

	[Header("Decrease speed while firing")]
	public float decreaseSpeed = 0.6f;

	private bool isSpeedDecreased;

	[SyncVar]
	public bool isFiring;

	public Timer fireIntervalTimer = new Timer(0.08f);

	[Header("Crossbow MG")]
	private float crossbowMGBonus;

	[Header("Hold To Attack")]
	private bool isAttackButtonDown;

	[Header("Auto Reload")]
	private float autoReloatTimer;

	[Header("Lightning Arrow")]
	public NewWeaponFireData lightningArrow;

	public CharacterDebuff electricDebuffPrefab;

	[Header("Add Ammo When Critical")]
	private float addAmmoWhenCritiaclTimer;

	[Header("Mini Drone")]
	public bool useMiniDrone;

	public NewWeaponFireData enhancedMiniDroneAttack;

	public float miniDroneAddDamagePercentPerMP = 2f;

	public override float AttackWeightPerSwing
	{
		get
		{
			// Scales the base weight by the fire interval relative to 0.33 s. With the default
			// 0.08 s interval that is a factor of about 0.24, so rapid shots weigh less each.
			return base.AttackWeightPerSwing * (fireIntervalTimer.time / 0.33f);
		}
	}

	public int SpecialAttackCost
	{
		get
		{
			// A mini drone has a fixed base cost of 3, and the stored cost is not used.
			int num = specialAttackCost;
			if (useMiniDrone)
			{
				num = 3;
			}
			// Reduction is a percentage of the base cost, and the result is truncated to an int.
			// Cost 10 with a 25 reduction gives 7.5, which becomes 7. Reductions above 100 go
			// negative and are clamped to 0.
			float cost = num - (float)num * (owner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);
			if (cost < 0f)
			{
				cost = 0f;
			}
			return (int)cost;
		}
	}

	public override bool CanCast
	{
		get
		{
			return !isFiring;
		}
	}

	public override Vector3 FirePosition_SpecialAttack()
	{
		return FirePosition();
	}

	public override Vector3 FirePosition_DashAttack()
	{
		return owner.transform.position;
	}

	public override NewWeaponFireData GetSpecialAttack(int idx)
	{
		// MP above 50 counts toward the drone. The enhanced attack is chosen only when that excess
		// passes 100: MaxMp 200 gives 150 and picks the enhanced attack, while MaxMp 150 gives
		// exactly 100 and keeps the base one.
		if (useMiniDrone && (bool)owner && (bool)owner.unitAvatar)
		{
			int num = 50;
			int maxMp = owner.unitAvatar.MaxMp;
			if (Mathf.Max(0, maxMp - num) > 100)
			{
				return enhancedMiniDroneAttack;
			}
		}
		return base.GetSpecialAttack(idx);
	}

	protected override void Awake()
	{
		base.Awake();
		if (!reloadBar && (bool)reloadBarPrefab)
		{
			// The bar is created as a child of the weapon, so it exists on server and clients
			// alike. OnDestroy removes it.
			reloadBar = UnityEngine.Object.Instantiate(reloadBarPrefab, base.transform);
		}
	}

	private void Start()
	{
		if (crossbowAnimator == null)
		{
			return;
		}
		// Builds the animator's state graph. Each fire trigger moves IDLE or FIRE into FIRE, and
		// FIRE falls back to IDLE through an always-true criterion.
		List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>
		{
			new FSMTransitionMetadata("IDLE", "FIRE", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)),
			new FSMTransitionMetadata("FIRE", "FIRE", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)),
			new FSMTransitionMetadata("FIRE", "IDLE", new FSMTransitionCriteria(() => true), true)
		};
		if (hasReloadingAnimation)
		{
			// The reload states follow the synced isReloading flag: EMPTY holds while a reload
			// runs, and RELOAD plays once it ends.
			list.Add(new FSMTransitionMetadata("IDLE", "EMPTY", new FSMTransitionCriteria(() => isReloading)));
			list.Add(new FSMTransitionMetadata("EMPTY", "RELOAD", new FSMTransitionCriteria(() => !isReloading)));
			list.Add(new FSMTransitionMetadata("RELOAD", "IDLE", new FSMTransitionCriteria(() => true), true));
		}
		if (hasIceBuffTransformAnimation)
		{
			// isIceBuffTransformed is set locally by SubAttackButtonDown and polled from the
			// ICECROSSBOWBUFF stat on clients. It switches the graph between the normal and
			// transformed idle/fire pairs.
			list.Add(new FSMTransitionMetadata("IDLE", "TRANSFORMED_IDLE", new FSMTransitionCriteria(() => isIceBuffTransformed)));
			list.Add(new FSMTransitionMetadata("TRANSFORMED_IDLE", "IDLE", new FSMTransitionCriteria(() => !isIceBuffTransformed)));
			list.Add(new FSMTransitionMetadata("TRANSFORMED_IDLE", "TRANSFORMED_FIRE", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)));
			list.Add(new FSMTransitionMetadata("TRANSFORMED_FIRE", "TRANSFORMED_FIRE", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered)));
			list.Add(new FSMTransitionMetadata("TRANSFORMED_FIRE", "TRANSFORMED_IDLE", new FSMTransitionCriteria(() => true), true));
		}
		crossbowAnimator.SetTransition(list);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if ((bool)reloadBar)
		{
			UnityEngine.Object.Destroy(reloadBar.gameObject);
			reloadBar = null;
		}
	}

	private void Update()
	{
		// Counts down every frame on every instance. Only hit handlers where it has reached zero
		// grant ammo.
		addAmmoWhenCritiaclTimer -= Time.deltaTime;
		if (base.isServer)
		{
			if (!iceBuffCoolDownTimer.Check())
			{
				iceBuffCoolDownTimer.AddTimer(Time.deltaTime);
			}
			if (continueBonusCount > 0 && continueBonusResetTimer.Update(Time.deltaTime))
			{
				continueBonusCount--;
			}
			// The spare magazine limit is the default count plus the CROSSBOWADDITIONALMAGAZINE
			// stat. When the stat drops, the stored count is lowered to the new limit at once.
			int customStatUnsafe = owner.unitAvatar.GetCustomStatUnsafe("CROSSBOWADDITIONALMAGAZINE");
			int num = defaultMagazineCount + customStatUnsafe;
			if (remainingMagazineCount > num)
			{
				NetworkremainingMagazineCount = num;
			}
			int magazineCapacity = defaultMagazineCapacity + owner.unitAvatar.GetCustomStatUnsafe("CROSSBOWAMMO");
			// Capacity follows the CROSSBOWAMMO stat. Ammo is clamped only when the capacity value
			// changes, so ammo pushed over capacity by AddAmmo stays until the next change.
			if (magazineCapacity != currentMagazineCapacity)
			{
				NetworkcurrentMagazineCapacity = magazineCapacity;
				if (ammoInCurrentMagazine > currentMagazineCapacity)
				{
					NetworkammoInCurrentMagazine = currentMagazineCapacity;
				}
			}
			// intervalSpeed is the speed of the fire-interval timer. It is 0 while the owner cannot move or
			// is dead, so the interval stops rather than charging in the background.
			float intervalSpeed;
			if (owner.unitAvatar.CanMove && !owner.unitAvatar.IsDead)
			{
				intervalSpeed = 1f;
			}
			else
			{
				intervalSpeed = 0f;
			}
			if ((bool)owner)
			{
				// The move-speed penalty is applied once and tracked by isSpeedDecreased. The else
				// branch and CancelWeaponAction add it back, so the multiplier is restored exactly
				// once.
				if (isFiring && owner.unitAvatar.CanMove && !owner.unitAvatar.IsDead && !isReloading)
				{
					if (!isSpeedDecreased)
					{
						UnitAvatar unitAvatar = owner.unitAvatar;
						unitAvatar.localMoveSpeedMultiplier = unitAvatar.localMoveSpeedMultiplier - decreaseSpeed;
						isSpeedDecreased = true;
					}
					if (owner.unitAvatar.GetCustomStatUnsafe("CROSSBOWMG") > 0)
					{
						crossbowMGBonus += Time.deltaTime * 0.665f;
						if (crossbowMGBonus > 0.6f)
						{
							crossbowMGBonus = 0.6f;
						}
					}
				}
				else
				{
					if (isSpeedDecreased)
					{
						UnitAvatar unitAvatar2 = owner.unitAvatar;
						unitAvatar2.localMoveSpeedMultiplier = unitAvatar2.localMoveSpeedMultiplier + decreaseSpeed;
						isSpeedDecreased = false;
					}
					crossbowMGBonus = 0f;
				}
				// Example: ATTACKSPEED 20 with a full 0.6 MG bonus gives 1 + 0.2 + 0.6 = 1.8, so
				// the interval runs 1.8 times as fast. ICEBUFF_DECREASEATTACKSPEED 30 would then
				// bring it down to 1.5.
				intervalSpeed += owner.unitAvatar.GetCustomStatUnsafe("ATTACKSPEED") / 100f + crossbowMGBonus;
				if (owner.unitAvatar.GetCustomStatUnsafe("MOVESPEEDTOATTACKSPEED") > 0)
				{
					// Only move speed above the normal multiplier of 1 counts. A multiplier of
					// 1.25 adds 0.25 to the interval speed.
					float num4 = owner.unitAvatar.moveSpeedMultiplier - 1f;
					if (num4 > 0f)
					{
						intervalSpeed += num4;
					}
				}
				int customStatUnsafe2 = owner.unitAvatar.GetCustomStatUnsafe("ICEBUFF_DECREASEATTACKSPEED");
				if (customStatUnsafe2 > 0)
				{
					intervalSpeed -= (float)customStatUnsafe2 / 100f;
				}
			}
			fireIntervalTimer.AddTimer(Time.deltaTime * intervalSpeed);
			if (isReloading)
			{
				float num5;
				// Reload rate in seconds per second. With the default 2 s reload and
				// CROSSBOWRELOADSPEED 50, the rate is 1.5 and the reload takes about 1.33 s. A
				// fast reload at 5 plus 0.5 takes about 0.36 s.
				if (isFastReloading)
				{
					num5 = fastReloadSpeed;
				}
				else
				{
					num5 = 1f;
				}
				num5 += (float)owner.unitAvatar.GetCustomStatUnsafe("CROSSBOWRELOADSPEED") * 0.01f;
				reloadTimer = reloadTimer + Time.deltaTime * num5;
				if (reloadTimer >= reloadTime)
				{
					reloadTimer = 0f;
					// Completion refills the current magazine and resets spare magazines to the
					// stat-adjusted limit. It also clears the fast-reload flag, so the next reload
					// runs at normal speed.
					NetworkammoInCurrentMagazine = currentMagazineCapacity;
					NetworkremainingMagazineCount = defaultMagazineCount + customStatUnsafe;
					NetworkisReloading = false;
					isFastReloading = false;
					RpcReloadComplete();
				}
			}
			else if (isFiring)
			{
				// A shot fires only when no weapon swing is in progress and the interval has
				// expired. The timer is advanced only by the AddTimer call above, and this check
				// is given zero time.
				if (owner.currentWeaponSwing == -1 && fireIntervalTimer.Update(0f))
				{
					owner.SetAttackDirection(owner.aimedPositionClientside);
					if (ammoInCurrentMagazine > 0)
					{
						bool flag = true;
						Vector3 attackDirection = owner.attackDirection;
						// While the ice buff stat is active, each shot uses the ice arrow. With
						// infiniteAmmoDuringBuff set, the shot costs no ammo.
						if (owner.unitAvatar.GetCustomStatUnsafe("ICECROSSBOWBUFF") > 0)
						{
							int num6 = 0;
							if (infiniteAmmoDuringBuff)
							{
								flag = false;
							}
							else if (ammoInCurrentMagazine % currentMagazineCapacity == 1)
							{
								num6 = 1;
							}
							owner.BeginAttackAnimationFullyManual(num6);
							owner.CreateBasicAttackSwingFullyManual(iceArrow, num6, attackDirection, 1);
							owner.EndAttackAnimationFullyManual();
							RpcCreateBasicAttackFx_Ice();
							RpcCreateBasicAttackFx(owner.shoulder.swingPoint.position, attackDirection);
						}
						else
						{
							int num7 = 0;
							if (ammoInCurrentMagazine % currentMagazineCapacity == 1)
							{
								num7 = 1;
							}
							int customStatUnsafe3 = owner.unitAvatar.GetCustomStatUnsafe("LIGHTNINGCROSSBOW");
							owner.BeginAttackAnimationFullyManual(num7);
							// LIGHTNINGCROSSBOW is a percent chance: a stat of 30 turns about 30
							// of every 100 shots into lightning arrows.
							if (UnityEngine.Random.Range(0, 100) < customStatUnsafe3)
							{
								owner.CreateBasicAttackSwingFullyManual(lightningArrow, num7, attackDirection, 0);
								RpcCreateBasicAttackFx_Lightning();
							}
							else
							{
								owner.CreateBasicAttackSwing_ManualDirection(num7, attackDirection);
								RpcCreateBasicAttackFx(num7);
							}
							owner.EndAttackAnimationFullyManual();
						}
						if (flag)
						{
							NetworkammoInCurrentMagazine = ammoInCurrentMagazine - 1;
						}
						// Firing a basic shot clears the special-attack combo bonus and restarts
						// the auto-reload wait.
						continueBonusCount = 0;
						RpcCreateBasicAttackFx(owner.shoulder.swingPoint.position, attackDirection);
						autoReloatTimer = 0f;
					}
					if (ammoInCurrentMagazine <= 0)
					{
						// A spare magazine is swapped in instantly without a reload. Only when
						// this is the last one does an empty magazine start a timed reload.
						if (remainingMagazineCount > 1)
						{
							NetworkremainingMagazineCount = remainingMagazineCount - 1;
							NetworkammoInCurrentMagazine = currentMagazineCapacity;
						}
						else
						{
							ReloadOnServer();
						}
					}
				}
			}
			else if ((ammoInCurrentMagazine < currentMagazineCapacity || remainingMagazineCount < defaultMagazineCount + customStatUnsafe) && (bool)owner && (bool)owner.unitAvatar && !owner.unitAvatar.IsInBattle)
			{
				autoReloatTimer += Time.deltaTime;
			}
			else
			{
				autoReloatTimer = 0f;
			}
			if (autoReloatTimer >= 1.5f)
			{
				autoReloatTimer = 0f;
				ReloadOnServer();
			}
		}
		if (!base.isClient)
		{
			return;
		}
		if ((bool)reloadBar && (bool)owner)
		{
			// Keeps the bar under the owner and sets its fill from the synced reload progress.
			// Example: 1 s into a 2 s reload shows 0.5.
			reloadBar.transform.position = owner.transform.position + new Vector3(0f, -0.46875f);
			reloadBar.reloadRatio = reloadTimer / reloadTime;
		}
		// The ice effects are checked every 0.25 s rather than each frame. They follow the owner's
		// stat, so clients see the buff's state without a separate message.
		if (specialAttackType == ESpecialAttackType.IceBuff && iceLoopFxTimer.Update(Time.deltaTime) && (bool)owner && (bool)owner.unitAvatar)
		{
			int customStatUnsafe4 = owner.unitAvatar.GetCustomStatUnsafe("ICECROSSBOWBUFF");
			if ((bool)iceLoopFxObject)
			{
				iceLoopFxObject.SetActive(customStatUnsafe4 > 0);
			}
			isIceBuffTransformed = customStatUnsafe4 > 0;
		}
	}

	private void LateUpdate()
	{
		// Restarts firing when the attack button is still held after a swing has blocked
		// AttackButtonDown. The owner can then keep holding the button through a dash or special
		// attack.
		if (base.isServer && isAttackButtonDown && !isFiring && owner.currentWeaponSwing == -1 && owner.unitAvatar.CanMove)
		{
			isFiring = true;
			if ((bool)owner)
			{
				owner.attackDirectionAiming = true;
			}
		}
	}

	public void AddAmmo(int amount)
	{
		// A full magazine is kept as one more spare magazine if there is room, and the current
		// magazine then holds just `amount` arrows. If there is no room, nothing is added.
		if (ammoInCurrentMagazine >= currentMagazineCapacity)
		{
			int customStatUnsafe = owner.unitAvatar.GetCustomStatUnsafe("CROSSBOWADDITIONALMAGAZINE");
			if (remainingMagazineCount < defaultMagazineCount + customStatUnsafe)
			{
				NetworkremainingMagazineCount = remainingMagazineCount + 1;
				NetworkammoInCurrentMagazine = amount;
			}
		}
		else
		{
			// Below capacity the amount is added without clamping. With ammo 5, capacity 6 and
			// amount 3, the result is 8.
			NetworkammoInCurrentMagazine = ammoInCurrentMagazine + amount;
		}
		// Any ammo gain cancels a running reload. reloadTimer keeps its progress, so the next
		// reload resumes from there.
		if (isReloading)
		{
			NetworkisReloading = false;
		}
	}

	protected override void OnAttack_Basic(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		base.OnAttack_Basic(victim, damage, projectile);
		if ((bool)owner)
		{
			if (owner.unitAvatar.GetCustomStatUnsafe("LIGHTNINGCROSSBOW") > 0)
			{
				UnitAvatar unitAvatar = victim as UnitAvatar;
				// Chain-lightning cloud charges are granted only for hits on non-dummy units, and
				// only from bullets with chain lightning turned on.
				if (unitAvatar == null || unitAvatar.monsterType == EMonsterType.Dummy)
				{
					return;
				}
				if ((bool)projectile)
				{
					Bullet bullet = projectile as Bullet;
					if (bullet != null && bullet.turnOnChainLightning)
					{
						int customStatUnsafe = owner.unitAvatar.GetCustomStatUnsafe("LIGHTNINGCROSSBOW_CLOUD");
						if ((bool)owner.unitAvatar.Inventory)
						{
							ComboEffectBase comboEffectBase = owner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
							if (comboEffectBase != null && comboEffectBase.isEnabled)
							{
								ComboEffect_DarkCloud comboEffect_DarkCloud = comboEffectBase as ComboEffect_DarkCloud;
								if (comboEffect_DarkCloud != null)
								{
									// Adds LIGHTNINGCROSSBOW_CLOUD charges to the DARKCLOUD combo
									// effect, but only while that effect is enabled on the owner's
									// inventory.
									comboEffect_DarkCloud.AddCloud(customStatUnsafe);
								}
							}
						}
					}
				}
			}
			if (damage.IsCriticalOrExecutionAttack && addAmmoWhenCritiaclTimer <= 0f)
			{
				int customStatUnsafe2 = owner.unitAvatar.GetCustomStatUnsafe("ADDAMMOWHENCRITICAL");
				if (customStatUnsafe2 > 0)
				{
					AddAmmo(customStatUnsafe2);
					addAmmoWhenCritiaclTimer = 0.2f;
				}
			}
			// The electric debuff applies only to projectiles whose swing id is ELECTRICARROW.
			// Frostbite applies to any basic hit while the ice buff stat is active.
			if (electricDebuffPrefab != null && (bool)projectile && projectile.swingId == "ELECTRICARROW")
			{
				UnitAvatar unitAvatar2 = victim as UnitAvatar;
				if (unitAvatar2 != null)
				{
					unitAvatar2.ApplyDebuff(electricDebuffPrefab, owner.unitAvatar);
				}
			}
			if (frostbiteDebuffPrefab != null && owner.unitAvatar.GetCustomStatUnsafe("ICECROSSBOWBUFF") > 0)
			{
				UnitAvatar unitAvatar3 = victim as UnitAvatar;
				if (unitAvatar3 != null)
				{
					unitAvatar3.ApplyDebuff(frostbiteDebuffPrefab, owner.unitAvatar);
				}
			}
		}
	}

	protected override void OnAttack_Dash(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		base.OnAttack_Dash(victim, damage, projectile);
		// Same critical-hit ammo rule as basic hits, sharing the same 0.2 s cooldown.
		if ((bool)owner && damage.IsCriticalOrExecutionAttack && addAmmoWhenCritiaclTimer <= 0f)
		{
			int customStatUnsafe = owner.unitAvatar.GetCustomStatUnsafe("ADDAMMOWHENCRITICAL");
			if (customStatUnsafe > 0)
			{
				AddAmmo(customStatUnsafe);
				addAmmoWhenCritiaclTimer = 0.2f;
			}
		}
	}

	protected override void OnAttack_Special(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		base.OnAttack_Special(victim, damage, projectile);
		// Same critical-hit ammo rule again, so all three attack kinds share one cooldown.
		if ((bool)owner && damage.IsCriticalOrExecutionAttack && addAmmoWhenCritiaclTimer <= 0f)
		{
			int customStatUnsafe = owner.unitAvatar.GetCustomStatUnsafe("ADDAMMOWHENCRITICAL");
			if (customStatUnsafe > 0)
			{
				AddAmmo(customStatUnsafe);
				addAmmoWhenCritiaclTimer = 0.2f;
			}
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		// Brings the bar in line with the synced values held when the client starts, even when no
		// later change reaches the hooks.
		if ((bool)reloadBar)
		{
			reloadBar.SetMagazineCapacity(currentMagazineCapacity);
			reloadBar.SetMagazineCount(remainingMagazineCount);
			reloadBar.SetAmmoInCurrentMagazine(ammoInCurrentMagazine);
		}
	}

	protected override void OnInitialized(WeaponControllerSimple controller)
	{
		base.OnInitialized(controller);
		// Capacity must be set first. The ammo line reads currentMagazineCapacity, so the magazine
		// fills to the default capacity.
		NetworkcurrentMagazineCapacity = defaultMagazineCapacity;
		NetworkammoInCurrentMagazine = currentMagazineCapacity;
		NetworkremainingMagazineCount = defaultMagazineCount;
		iceBuffCoolDownTimer.Ratio = 1f;
	}

	public override void CancelWeaponAction()
	{
		base.CancelWeaponAction();
		if (isSpeedDecreased)
		{
			UnitAvatar unitAvatar = owner.unitAvatar;
			unitAvatar.localMoveSpeedMultiplier = unitAvatar.localMoveSpeedMultiplier + decreaseSpeed;
			isSpeedDecreased = false;
		}
		crossbowMGBonus = 0f;
		// isAttackButtonDown is cleared too, so LateUpdate will not restart firing after a cancel.
		isFiring = false;
		if ((bool)owner)
		{
			owner.attackDirectionAiming = false;
		}
		isAttackButtonDown = false;
	}

	public override void AttackButtonDown(int dashAttack)
	{
		base.AttackButtonDown(dashAttack);
		// Set before the swing check, so a press during a swing is remembered and LateUpdate can
		// start firing once the swing ends.
		isAttackButtonDown = true;
		if (owner.currentWeaponSwing != -1)
		{
			return;
		}
		// Only dashAttack value 1 with a dash attack available plays the dash animation. Any other
		// value falls through to normal firing.
		if (dashAttack > 0 && isDashAttackAvailable >= 1 && dashAttack == 1)
		{
			owner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
			return;
		}
		isFiring = true;
		if ((bool)owner)
		{
			owner.attackDirectionAiming = true;
		}
	}

	public override void AttackButtonUp()
	{
		base.AttackButtonUp();
		isFiring = false;
		isAttackButtonDown = false;
		if ((bool)owner)
		{
			owner.attackDirectionAiming = false;
		}
	}

	public override void SubAttackButtonDown()
	{
		base.SubAttackButtonDown();
		if (owner.currentWeaponSwing != -1)
		{
			return;
		}
		if (owner.unitAvatar.MP < SpecialAttackCost)
		{
			// Without a client connection the low-MP popup is spawned here directly. Otherwise it
			// is sent only to the owning client.
			if (connectionToClient == null)
			{
				UIManager.Pool.Spawn<UI_DamageParticle>(owner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
				return;
			}
			TargetMpWarning(connectionToClient);
		}
		else if (specialAttackType == ESpecialAttackType.FireBullet)
		{
			int specialAttackCost = SpecialAttackCost;
			owner.unitAvatar.UseMp(specialAttackCost);
			// The sweep animation starts the special attack. Sweep number 1 selects the mini-drone
			// variant and 0 the standard one.
			owner.SetMpConsumedAttackTriggerFromAnimationValue(specialAttackCost);
			owner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
			if (useMiniDrone)
			{
				owner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 1);
			}
			else
			{
				owner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 0);
			}
		}
		else if (specialAttackType == ESpecialAttackType.FastReload)
		{
			if (isFastReloading)
			{
				return;
			}
			// The fast reload is only used, and MP only spent, when the magazine or spare
			// magazines are below their defaults. isFastReloading then raises the reload rate in
			// Update until the reload completes.
			if (ammoInCurrentMagazine < currentMagazineCapacity || remainingMagazineCount < defaultMagazineCount)
			{
				owner.unitAvatar.UseMp(SpecialAttackCost);
				RpcFastReload();
				isFastReloading = true;
				ReloadOnServer();
			}
		}
		else if (specialAttackType == ESpecialAttackType.IceBuff && iceBuffCoolDownTimer.Check() && (bool)iceBuffPrefab)
		{
			RpcCreateIceBuffFx();
			owner.unitAvatar.UseMp(SpecialAttackCost);
			owner.unitAvatar.ApplyBuff(iceBuffPrefab);
			isIceBuffTransformed = true;
			iceBuffCoolDownTimer.Ratio = 0f;
		}
	}

	public override bool HasReloadInput
	{
		get
		{
			return true;
		}
	}

	public override void ReloadButtonDown()
	{
		base.ReloadButtonDown();
		ReloadOnServer();
	}

	private void ReloadOnServer()
	{
		// Keeps a second request from restarting a reload that is already running, which would
		// replay its effects.
		if (isReloading)
		{
			return;
		}
		// isReloading is false at this point, so clients play the reload sound along with the
		// effect.
		RpcReload(isReloading);
		NetworkisReloading = true;
	}

	[TargetRpc]
	private void TargetMpWarning(NetworkConnectionToClient conn)
	{
		UIManager.Pool.Spawn<UI_DamageParticle>(owner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
	}

	[ClientRpc]
	private void RpcCreateIceBuffFx()
	{
		if (!iceBuffSound.IsNull && (bool)owner)
		{
			FMODUnity.RuntimeManager.PlayOneShot(iceBuffSound, owner.transform.position);
		}
		if ((bool)iceBuffFxPrefab && (bool)mainWeaponBody)
		{
			SpriteFx.Pool.Spawn(iceBuffFxPrefab, mainWeaponBody.transform.position);
		}
		if ((bool)iceSniperTransformFxAnimator)
		{
			// Reactivates the transform effect if it was turned off and restarts it from its first
			// frame.
			if (!iceSniperTransformFxAnimator.gameObject.activeSelf)
			{
				iceSniperTransformFxAnimator.gameObject.SetActive(true);
			}
			iceSniperTransformFxAnimator.ResetIdx();
		}
	}

	protected override void OnSpecialAttackCreated(int idx, ProjectileBase projectile)
	{
		base.OnSpecialAttackCreated(idx, projectile);
		if (continueBonus && (bool)projectile)
		{
			// Each special attack in a chain adds 10% per earlier chained attack. The first adds
			// 0%, then 10%, and so on up to 50%. Each special attack also restarts the reset
			// timer.
			projectile.additionalDamagePercent += continueBonusCount * 10;
			continueBonusCount++;
			if (continueBonusCount > 5)
			{
				continueBonusCount = 5;
			}
			continueBonusResetTimer.SetTimer(0f);
		}
		if (!useMiniDrone || !projectile || !owner)
		{
			return;
		}
		int baseMp = 50;
		int maxMp = owner.unitAvatar.MaxMp;
		// Every MP above 50 adds miniDroneAddDamagePercentPerMP percent. MaxMp 80 with the default
		// 2 gives 30 × 2 = 60% extra damage.
		float bonusDamagePercent = Mathf.Max(0, maxMp - baseMp) * miniDroneAddDamagePercentPerMP;
		projectile.additionalDamagePercent += bonusDamagePercent;
	}

	[ClientRpc]
	private void RpcCreateBasicAttackFx(int fireId)
	{
		// A fire id of -1 means no swing, so no effect is spawned.
		if (fireId == -1)
		{
			return;
		}
		CreateBasicAttackSwingFx(fireId);
	}

	[ClientRpc]
	private void RpcCreateBasicAttackFx_Lightning()
	{
		if ((bool)lightningArrow)
		{
			CreateBasicAttackSwingFxFullyManual(lightningArrow);
		}
	}

	[ClientRpc]
	private void RpcCreateBasicAttackFx_Ice()
	{
		if ((bool)iceArrow)
		{
			CreateBasicAttackSwingFxFullyManual(iceArrow);
		}
	}

	/// <summary>
	/// Channel 1 is Mirror's unreliable channel, so a lost message only drops a muzzle effect.
	/// </summary>
	[ClientRpc(channel = 1)]
	private void RpcCreateBasicAttackFx(Vector2 pos, Vector2 attackDirection)
	{
		if (weaponWieldType == EWeaponWieldType.Dual)
		{
			if (basicAttackFx.Length >= 2)
			{
				// The two dual-wield effects get a random offset of up to 0.125 units each, so
				// they do not overlap exactly.
				SpriteFx.Pool.Spawn(basicAttackFx[0], pos + UnityEngine.Random.insideUnitCircle * 0.125f).SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(attackDirection)));
				SpriteFx.Pool.Spawn(basicAttackFx[1], pos + UnityEngine.Random.insideUnitCircle * 0.125f).SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(attackDirection)));
			}
		}
		else if (basicAttackFx.Length != 0)
		{
			SpriteFx.Pool.Spawn(basicAttackFx[currentBasicAttackFxIdx], pos).SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(attackDirection)));
			// Cycles through the effects in order: with three effects, shots use 0, 1, 2, 0, and
			// so on.
			currentBasicAttackFxIdx++;
			if (currentBasicAttackFxIdx >= basicAttackFx.Length)
			{
				currentBasicAttackFxIdx = 0;
			}
		}
		if ((bool)owner)
		{
			owner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
		}
	}

	[ClientRpc]
	private void RpcReload(bool alreadyReloaded)
	{
		if ((bool)owner)
		{
			if ((bool)owner.unitAvatar && (bool)owner.unitAvatar.TopdownActor && (bool)reloadFx)
			{
				SpriteFx.Pool.Spawn(reloadFx, owner.unitAvatar.TopdownActor.Position_Center);
			}
			if (!alreadyReloaded && !reloadSound.IsNull)
			{
				FMODUnity.RuntimeManager.PlayOneShot(reloadSound, owner.transform.position);
			}
		}
	}

	[ClientRpc]
	private void RpcReloadComplete()
	{
		if (!reloadCompleteSound.IsNull && (bool)owner)
		{
			FMODUnity.RuntimeManager.PlayOneShot(reloadCompleteSound, owner.transform.position);
		}
	}

	[ClientRpc]
	private void RpcFastReload()
	{
		if (!fastReloadSound.IsNull && (bool)owner)
		{
			FMODUnity.RuntimeManager.PlayOneShot(fastReloadSound, owner.transform.position);
		}
		if ((bool)fastReloadFx)
		{
			SpriteFx.Pool.Spawn(fastReloadFx, owner.transform.position);
		}
	}

	protected override void OnClientsideReceivedMessage(string message)
	{
		if (message == "CrossbowAttack")
		{
			// Sets the trigger that the animator graph from Start reads to move into its fire
			// states.
			attackAnimationTrigger.SetValue(true);
		}
	}

	private void HookMagazineCapacity(int oldValue, int newValue)
	{
		if ((bool)reloadBar)
		{
			reloadBar.SetMagazineCapacity(newValue);
		}
	}

	private void HookMagazineCount(int oldValue, int newValue)
	{
		if ((bool)reloadBar)
		{
			reloadBar.SetMagazineCount(newValue);
		}
	}

	private void HookAmmoInCurrentMagazine(int oldValue, int newValue)
	{
		if ((bool)reloadBar)
		{
			reloadBar.SetAmmoInCurrentMagazine(newValue);
		}
	}

	private void HookReloading(bool oldValue, bool newValue)
	{
		if ((bool)reloadBar)
		{
			// Passes the current reload progress along with the new state, so the bar starts from
			// where the reload stands.
			reloadBar.SetReloading(newValue, reloadTimer / reloadTime);
		}
	}

	protected override void OnCreateDashAttackServerside(int idx, Vector3 position, Vector3 aimedDelta)
	{
		base.OnCreateDashAttackServerside(idx, position, aimedDelta);
	}
}
