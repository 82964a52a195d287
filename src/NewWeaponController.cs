/*
 * Drives a character's weapons: equipping, selecting, aiming, melee and trigger attacks, weapon
 * skills, charge effects and magic casting. Input calls such as StartAttack, SelectWeapon and
 * CastButtonDown do the first checks and hand off to the current NewWeapon. Methods named after
 * animation phases then carry an action on, such as BeginAttackAnimation, BeginSwingAnimation and
 * the MagicEventAnimation_ methods. The equipped list and CurrentWeaponIdx are read by almost
 * every method. CancelAction is the shared reset: it ends any running swing, attack, skill, cast
 * or parry before a selection or equip change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewWeaponController : MonoBehaviour, IAimable, IAvatarStuckModule
{
    /// <summary>
    /// Maximum number of weapons in the equipped list; a value of 1 makes EquipWeapon replace the
    /// held weapon instead of failing.
    /// </summary>
    [Header("무기 장착")]
    public int weaponSlotCount = 1;

    /// <summary>
    /// Equipped weapons in equip order; UnequipWeapon removes with RemoveAt, so entries after the
    /// removed one move down one index.
    /// </summary>
    readonly List<NewWeapon> equipped = new List<NewWeapon>();
    /// <summary>
    /// Index into equipped of the active weapon, or -1 when none is selected; it can point past the
    /// list, which is why CurrentWeapon bounds-checks it.
    /// </summary>
    public int CurrentWeaponIdx { get; private set; } = -1;
    /// <summary>
    /// Wield settings of the selected weapon, set only through Wield; null when nothing is wielded,
    /// yet the attack and trigger methods read it without a null check.
    /// </summary>
    private WeaponWieldEntity currentWieldEntity;
    
    [Header("조준")]
    public WeaponShoulder shoulder;
    public WeaponShoulder subShoulder;
    public WeaponShoulder magicShoulder;
    public Vector3 defaultShoulderPosition = new Vector3(0.2f, 0.3f);
    /// <summary>
    /// Last world-space aim target; AbsoluteAim sets it even with no weapon selected, and magic
    /// casts fire toward it.
    /// </summary>
    public Vector3 aimedPosition = Vector3.zero;
    public bool IsAnyWeaponEquipped => equipped.Count > 0;
    public int WeaponCount => equipped.Count;
    /// <summary>
    /// When true, the weapon may draw behind the body and the shoulders flip to their downward pose
    /// for targets below the owner.
    /// </summary>
    public bool canTurnAround = false;
    public NewWeapon CurrentWeapon
    {
        get
        {
            if (CurrentWeaponIdx < 0 || CurrentWeaponIdx >= equipped.Count)
                return null;
            return equipped[CurrentWeaponIdx];
        }
    }
    /// <summary>
    /// Pooled effects spawned by the charge callbacks; LateUpdate moves them with the owner every
    /// frame.
    /// </summary>
    SpriteFx currentChargingFx;
    SpriteFx currentCompleteChargeFx;
    /// <summary>
    /// Effect prefabs indexed by charge tier; a missing tier or empty entry spawns nothing.
    /// </summary>
    [Header("Charge")]
    public GameObject[] chagingFxByTier = new GameObject[0];
    public GameObject[] completeChargeFxByTier = new GameObject[0];

    /// <summary>
    /// Checked from outside before a switch; while any attack, skill or cast animation runs,
    /// selection is refused.
    /// </summary>
    public bool CanSelect => !IsAttacking;
    public UnitAvatar UnitAvatar { get; private set; }


    /// <summary>
    /// Swing id of the attack animation in progress, or -1 between attacks; the swing and
    /// end-attack methods do nothing while it is -1.
    /// </summary>
    private int currentAttackingAnimationId = -1;
    /// <summary>
    /// Cleared at each BeginAttackAnimation and passed to every Fire within that attack, so the
    /// fires of one attack share one target list.
    /// </summary>
    private List<CombatBehaviour> sharedTargetInSwing = new List<CombatBehaviour>();

    [Header("Swing")] 
    public float attackSpeed;
    /// <summary>
    /// True from an accepted StartAttack until StopAttack, so repeated presses are ignored until a
    /// release; OnCompleteReload also reads it to resume a held trigger.
    /// </summary>
    private bool attackButtonDownInputBuffer;

    /// <summary>
    /// Guards the parry invincibility so StartDodgeInvincible and StopDodgeInvincible on the avatar
    /// are each called once per pair.
    /// </summary>
    bool isParryInvincibleApplied;

    #region Action
    /// <summary>
    /// Each callback receives an index into equipped; after an unequip it is the index the weapon
    /// had before removal.
    /// </summary>
    public Action<int> onWeaponUpdated;
    public Action<int> onWeaponSelected;
    public Action<int> onWeaponDeselected;
    #endregion

    #region Non-Animation Magic Casting
    /// <summary>
    /// Set by CastButtonDown for magic without a casting animation; Update then polls the magic and
    /// ends the cast itself.
    /// </summary>
    [Header("Non-Animation Magic Casting")]
    bool isNonAnimationCasting;
    #endregion
    
    public Animator animator;

    /// <summary>
    /// Subscribes to the avatar's death and revive to tint the weapons; OnDestroy removes the same
    /// handlers.
    /// </summary>
    void Awake()
    {
        UnitAvatar = GetComponent<UnitAvatar>();
        UnitAvatar.OnDie += HandleDie;
        UnitAvatar.OnRevive += HandleRevive;
    }

    void OnDestroy()
    {
        UnitAvatar.OnDie -= HandleDie;
        UnitAvatar.OnRevive -= HandleRevive;
    }
    /// <summary>
    /// Ends an animation-free cast as soon as the magic stops reporting use; a null callback counts
    /// as not in use, so such a cast ends on the next frame.
    /// </summary>
    void Update()
    {
        if (isNonAnimationCasting && MagicEvent_IsUsingMagic?.Invoke() != true)
        {
            MagicEvent_StopFire?.Invoke();
            MagicEvent_EndCast?.Invoke();
            isNonAnimationCasting = false;
        }
    }
    /// <summary>
    /// Keeps the charge effects on the owner; the tiny negative y offset shifts them slightly off
    /// the owner's position.
    /// </summary>
    void LateUpdate()
    {
        if (currentChargingFx)
        {
            currentChargingFx.transform.position = transform.position + new Vector3(0, -0.0001f);
        }

        if (currentCompleteChargeFx)
        {
            // A completed-charge effect can be despawned elsewhere, so the reference is dropped
            // once it is no longer spawned.
            if (!currentCompleteChargeFx.IsSpawned)
            {
                currentCompleteChargeFx = null;
            }
            else
            {
                currentCompleteChargeFx.transform.position = transform.position + new Vector3(0, -0.0001f);
            }
        }
    }

    /// <summary>
    /// Ignored while no weapon index is selected; otherwise it stores the target and turns the
    /// shoulders and weapon toward it.
    /// </summary>
    public void Aim(Vector2 position)
    {
        if (CurrentWeaponIdx == -1)
            return;
        AbsoluteAim(position);
        UpdateShoulderAim();
    }
    
    public void AbsoluteAim(Vector2 position)
    {
        aimedPosition = position;
    }

    /// <summary>
    /// Rotates the main and magic shoulders to the aim angle. If the target is within 3 units of
    /// the owner, the weapon aims at a point 3 units out along the shoulder angle instead. Example:
    /// with a target 1 unit to the right, the weapon aims at the shoulder position plus about 3
    /// units in that direction.
    /// </summary>
    public void UpdateShoulderAim()
    {
        var aimAngle = BratavexUtility.GetAngle(aimedPosition, transform.position);
        // Up pose when turning around is off, or when the target is at or above the owner's y.
        var isAimToUpDir = (!canTurnAround || aimedPosition.y >= transform.position.y);

        shoulder.transform.eulerAngles = new Vector3(0, 0, aimAngle);
        shoulder.Aim(isAimToUpDir);
        subShoulder.Aim(isAimToUpDir);
        if (magicShoulder)
        {
            magicShoulder.transform.eulerAngles = new Vector3(0, 0, aimAngle);
            magicShoulder.Aim(isAimToUpDir);
        }

        if (!CurrentWeapon)
        {
            return;
        }

        // For weapons marked always in front of the body, a target at or below the owner draws
        // body 0 in front, and a higher target draws it behind.
        if (canTurnAround && currentWieldEntity.alwaysInFrontOfBody)
        {
            if (transform.position.y >= aimedPosition.y)
                CurrentWeapon.SetSortingOrderOfWeapon_InFrontOfOwner(0);
            else
                CurrentWeapon.SetSortingOrderOfWeapon_BehindOwner(0);
        }
        
        // Moves the target 0.0625 up in the up pose and 0.0625 down otherwise.
        var aim = aimedPosition - new Vector3(0,(isAimToUpDir ? -0.0625f : 0.0625f));
        if ((aim - transform.position).magnitude < 3f)
        {
            var amp = shoulder.transform.position + BratavexUtility.GetVector3FromAngle(shoulder.transform.eulerAngles.z) * 3f; 
            CurrentWeapon.Aim(amp);
        }
        else
        {
            CurrentWeapon.Aim(aim);
        }
    }


    /// <summary>
    /// Returns the weapon it replaced, or null both when nothing was replaced and on failure. Any
    /// running action is cancelled first. With one slot the old weapon is unequipped and swapped
    /// out; with more slots and no room, OnWeaponEquipFailed fires with SlotFull. Only the first
    /// weapon added is selected automatically.
    /// </summary>
    public NewWeapon EquipWeapon(NewWeapon weapon)
    {
        if (!weapon)
        {
            Debug.LogError("장착할 무기가 없습니다");
            return null;
        }

        UnitAvatar.CancelCurrentAction();
        NewWeapon replacedWeapon = null;
        //시스템의 제약으로 인해 무기는 1개만 소지할 수 있음.
        //무기를 변경하려 했지만 입력할 수 있는 수량이 부족한 경우, 가장 마지막에 입력한 무기를 대체하는 형태로 구현됨.
        if (equipped.Count >= weaponSlotCount)
        {
            if (weaponSlotCount == 1)
            {
                replacedWeapon = equipped[0];
                UnequipWeapon(equipped[0]);
            }
            else
            {
                OnWeaponEquipFailed?.Invoke(EEquipFailType.SlotFull);
                return null;
            }
                
        }

        weapon.Equip(this);
        equipped.Add(weapon);
        // The new weapon is always last, so its index is Count - 1.
        OnWeaponEquipped?.Invoke(equipped.Count - 1);
        onWeaponUpdated?.Invoke(equipped.Count - 1);

        if (equipped.Count == 1)
            SelectWeapon(0);
        
        return replacedWeapon;
    }

    /// <summary>
    /// Unknown or null weapons are ignored. If the weapon removed was the selected one, the index
    /// becomes -1 and no weapon is wielded until SelectWeapon is called again.
    /// </summary>
    public void UnequipWeapon(NewWeapon weapon)
    {
        if (!weapon)
            return;

        var equippedIdx = equipped.IndexOf(weapon);

        if (equippedIdx >= 0)
        {
            if (CurrentWeaponIdx == equippedIdx)
                CurrentWeaponIdx = -1;
            equipped[equippedIdx].Unequip();
            equipped.RemoveAt(equippedIdx);
            onWeaponDeselected?.Invoke(equippedIdx);
            onWeaponUpdated?.Invoke(equippedIdx);
            Debug.Log("Weapon Unequipped");
        }
    }

    /// <summary>
    /// Steps by axis and wraps over weaponSlotCount rather than the number equipped. Example: with
    /// 3 slots, index 2 plus 1 wraps to 0, and index 0 minus 1 wraps to 2. An index past the
    /// equipped weapons reaches SelectWeapon, which then wields nothing.
    /// </summary>
    public void SelectNextWeapon(int axis)
    {
        if(!IsAnyWeaponEquipped)
            return;
        if (axis == 0)
            return;
        var idx = CurrentWeaponIdx + axis;
        if (idx >= weaponSlotCount)
        {
            idx = 0;
        }
        else if (idx < 0)
        {
            idx = weaponSlotCount - 1;
        }

        SelectWeapon(idx);
    }

    public bool HasWeapon(int idx)
    {
        if (idx >= 0 && idx < WeaponCount) return true;
        return false;
    }
    
    /// <summary>
    /// Refused with no weapons, for the same index, or while the avatar cannot move. The running
    /// action is cancelled and the old weapon deactivated. Then the new index is stored even if no
    /// weapon is equipped there, in which case Wield(null) resets the animator and shoulder.
    /// onWeaponSelected fires for any index other than -1.
    /// </summary>
    public void SelectWeapon(int idx)
    {
        if (!IsAnyWeaponEquipped)
            return;
        if (idx == CurrentWeaponIdx)
            return;
        if (!UnitAvatar.CanMove)
            return;
        
        CancelAction();

        //already prev weapon activated.
        if (CurrentWeaponIdx != -1)
        {
            if (CurrentWeaponIdx < WeaponCount) equipped[CurrentWeaponIdx].Deactivate();
            onWeaponDeselected?.Invoke(CurrentWeaponIdx);
        }
        

        CurrentWeaponIdx = idx;
        bool isSuccess = false;
        if (CurrentWeaponIdx != -1)
        {
            if (CurrentWeaponIdx < WeaponCount)
            {
                isSuccess = true;
                equipped[CurrentWeaponIdx].Activate();
                Wield(equipped[CurrentWeaponIdx].Entity.wieldEntity);
                // The shoulder's swing point takes the weapon's fire point offset, so swing hits
                // start where this weapon fires from.
                shoulder.swingPoint.localPosition = equipped[CurrentWeaponIdx].firePoint.localPosition;
            }
            
            onWeaponSelected?.Invoke(CurrentWeaponIdx);
        }

        if (!isSuccess)
        {
            Wield(null);
        }
    }

    /// <summary>
    /// Swaps the animator controller and shoulder offset to match the entity, or to none and the
    /// default offset when it is null. Rebind and Update(0) make the new controller's pose apply at
    /// once rather than on the next frame.
    /// </summary>
    public void Wield(WeaponWieldEntity entity)
    {
        currentWieldEntity = entity;
        
        //뭔가 무기를 들었으면 들고 있는 무기에 맞는 걸로 교체.
        if (currentWieldEntity)
        {
            animator.runtimeAnimatorController = currentWieldEntity.wieldingController;
            shoulder.SetPosition(currentWieldEntity.shoulderPosition);
        }
        else
        {
            animator.runtimeAnimatorController = null;
            shoulder.SetPosition(defaultShoulderPosition);
        }

        subShoulder.SetPosition(new Vector2(-0.2f, 0.2f));
        
        animator.Rebind();
        animator.Update(0f);
    }

    /// <summary>
    /// True while a magic cast animation, a direct attack animation or a weapon-skill animation
    /// runs.
    /// </summary>
    public bool IsAttacking => isCastAnimationRunning || isAttackAnimationRunning.IsTrue() || isAttackSkillAnimationRunning.IsTrue();
    public bool IsDirectAttacking => isAttackAnimationRunning.IsTrue();
    private NestedBoolean isAttackAnimationRunning = NestedBoolean.Default;
    private NestedBoolean isAttackSkillAnimationRunning = NestedBoolean.Default;

    /// <summary>
    /// The buffer flag is set before the weapon checks, so a press during a reload is still
    /// remembered. An empty magazine triggers a reload, and trigger weapons start firing. For other
    /// weapons a press during the last swing is dropped unless the wield entity allows buffering
    /// it. Example: with 3 swing actions, a press during swing id 2 is ignored.
    /// </summary>
    public void StartAttack()
    {
        if (!UnitAvatar.CanMove)
            return;

        if (attackButtonDownInputBuffer)
            return;
        
        if (!IsAnyWeaponEquipped)
            return;

        attackButtonDownInputBuffer = true;

        if (!CurrentWeapon || !CurrentWeapon.isActiveAndEnabled || CurrentWeapon.IsReloading)
            return;

        if (CurrentWeapon.NeedToReload)
        {
            CurrentWeapon.Reload();
            return;
        }

        if (CurrentWeapon.WieldType == EWieldType.ByTrigger)
        {
            CurrentWeapon.StartTrigger();
            return;
        }

        if (!currentWieldEntity.allowInputBufferOnLastSwing && currentAttackingAnimationId == currentWieldEntity.countOfSwingAction-1)
            return;
        
        CurrentWeapon.StartAttack();
    }

    /// <summary>
    /// Only acts after an accepted StartAttack, and clears the buffer before the weapon checks so a
    /// release during a reload still counts.
    /// </summary>
    public void StopAttack()
    {
        if (!attackButtonDownInputBuffer)
            return;
        
        if (!IsAnyWeaponEquipped)
            return;

        attackButtonDownInputBuffer = false;

        if (!CurrentWeapon || CurrentWeapon.IsReloading)
            return;

        if (CurrentWeapon.WieldType == EWieldType.ByTrigger)
        {
            CurrentWeapon.StopTrigger();
            return;
        }

        CurrentWeapon.StopAttack();
    }

    /// <summary>
    /// Starts the current weapon's skill, if it has one, under the same movement, reload and
    /// activity checks as a normal attack.
    /// </summary>
    public void StartSubAction()
    {
        if (!UnitAvatar.CanMove)
            return;

        if (!IsAnyWeaponEquipped || !CurrentWeapon)
            return;
        if (CurrentWeapon.IsReloading || !CurrentWeapon.isActiveAndEnabled) 
            return;

        if (CurrentWeapon.WeaponSkill)
        {
            CurrentWeapon.WeaponSkill.StartAttack();
        }
    }

    public void StopSubAction()
    {
        if (!IsAnyWeaponEquipped || !CurrentWeapon)
            return;
        if (CurrentWeapon.IsReloading)
            return;

        if (CurrentWeapon.WeaponSkill)
        {
            CurrentWeapon.WeaponSkill.StopAttack();
        }
    }

    /// <summary>
    /// A cast may start only with a valid selected weapon and no attack, skill or cast animation
    /// running.
    /// </summary>
    public bool DoCastValidation()
    {
        if (!IsAnyWeaponEquipped)
            return false;
        
        if (CurrentWeaponIdx < 0 || CurrentWeaponIdx >= WeaponCount)
            return false;

        if (IsAttacking)
            return false;
        
        return true;
    }

    #region Magic Casting Event

    #region Magic Casting Event Instances
    /// <summary>
    /// Callbacks for the current cast, replaced on each CastButtonDown and cleared by
    /// MagicEventAnimation_EndCast.
    /// </summary>
    event Action                            MagicEvent_BeginCast;
    event Func<EChannelingType>             MagicEvent_IsChannelingMagic;
    event Action<Vector2, Vector2>          MagicEvent_StartFire;
    event Func<bool>                        MagicEvent_IsUsingMagic;
    event Action                            MagicEvent_StopFire;
    event Action                            MagicEvent_EndCast;
    #endregion
    
    /// <summary>
    /// Stores the cast callbacks and starts the cast. Animated magic only sets the channeling flag,
    /// and the MagicEventAnimation_ methods drive the rest. Other magic begins and fires at once
    /// from the magic shoulder toward aimedPosition, and Update ends it.
    /// </summary>
    public void CastButtonDown(EquippedMagicInstance slot, 
        Action onBeginCast, 
        Func<EChannelingType> isChannelingMagic, 
        Action<Vector2, Vector2> onStartFire,
        Func<bool> isUsingMagic,
        Action onStopFire, 
        Action onEndCast)
    {
        MagicEvent_BeginCast = onBeginCast;
        MagicEvent_IsChannelingMagic = isChannelingMagic;
        MagicEvent_StartFire = onStartFire;
        MagicEvent_IsUsingMagic = isUsingMagic;
        MagicEvent_StopFire = onStopFire;
        MagicEvent_EndCast = onEndCast;
        if (slot.MagicCharm.ContainedMagic.requireCastingAnimation)
        {
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, true);
        }
        else
        {
            isNonAnimationCasting = true;
            MagicEvent_BeginCast?.Invoke();
            MagicEvent_StartFire?.Invoke(magicShoulder.swingPoint.position, aimedPosition);
        }
    }

    bool isCastAnimationRunning = false;

    public event Action<string> OnCustomSpriteAnimationRequest;
    
    public void CustomAnimationRequest(string request)
    {
        OnCustomSpriteAnimationRequest?.Invoke(request);
    }
    
    public event Action<int> OnBeginAttackAnimation;

    /// <summary>
    /// Marks a swing as running and turns the shoulders first so the swing uses the current aim.
    /// Steering drops to 0.001 until EndAttckAnimation restores 1. Stop-type weapons add one to the
    /// avatar's input move block, which EndAttckAnimation subtracts again, so the two calls must
    /// stay paired.
    /// </summary>
    public void BeginAttackAnimation(int swingId)
    {
        UpdateShoulderAim();
        currentAttackingAnimationId = swingId;
        isAttackAnimationRunning.SetValue(true);
        OnBeginAttackAnimation?.Invoke(swingId);

        if (currentWieldEntity.speedWhenAttacking == EControlTypeWhenAttacking.Stop)
        {
            UnitAvatar.NetworkblockMoveByInput += 1;
            UnitAvatar.Stop();
        }
        
        sharedTargetInSwing.Clear();
        CurrentWeapon.BeginAttackAnimation();
        UnitAvatar.steeringSpeed = 0.001f;
        animator.SetBool(AnimHashContainer.instance.IsAttackingHash,
            true);
    }
    
    public event Action<int> OnEndAttackAnimation;

    /// <summary>
    /// Repeated calls do nothing once the id is -1, so CancelAction can call it whether or not an
    /// attack was running.
    /// </summary>
    public void EndAttckAnimation()
    {
        if (currentAttackingAnimationId == -1)
            return;
        var endedAttackingAnimationId = currentAttackingAnimationId;
        currentAttackingAnimationId = -1;
        isAttackAnimationRunning.SetValue(false);
        OnEndAttackAnimation?.Invoke(endedAttackingAnimationId);

        if (currentWieldEntity.speedWhenAttacking == EControlTypeWhenAttacking.Stop)
        {
            UnitAvatar.NetworkblockMoveByInput -= 1;
        }
        
        CurrentWeapon.EndAttackAnimation();
        UnitAvatar.steeringSpeed = 1f;
        animator.SetBool(AnimHashContainer.instance.IsAttackingHash,
            false);
    }

    public event Action<int> OnWeaponEquipped;

    public enum EEquipFailType
    {
        NotEnoughStatus,
        SlotFull,
        InBattle
    }
    public event Action<EEquipFailType> OnWeaponEquipFailed;

    

    /// <summary>
    /// Fires the current weapon from the shoulder's swing point and rotation, with the swing id and
    /// the shared target list of this attack.
    /// </summary>
    public void BeginSwingAnimation()
    {
        if (currentAttackingAnimationId == -1)
            return;
        
        equipped[CurrentWeaponIdx].Fire(currentAttackingAnimationId, shoulder.swingPoint.position, shoulder.swingPoint.eulerAngles, sharedTargetInSwing);
    }

    public void EndSwingAnimation()
    {
        if (currentAttackingAnimationId == -1)
            return;
        
        equipped[CurrentWeaponIdx].StopFire();
    }

    /// <summary>
    /// Sends the stuck trigger and clears the attack and magic animator parameters when a
    /// controller is set. It then stops any running cast, ends swing, attack and skill phases,
    /// drops the parry invincibility and tells the weapon it was interrupted. Each End call checks
    /// its own state, so this works at any point of an action.
    /// </summary>
    public void CancelAction()
    {
        if (animator.runtimeAnimatorController)
        {
            animator.SetTrigger(AnimHashContainer.Instance.StuckHash);
            animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, false);
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, false);
            animator.ResetTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);
        }
        if (isCastAnimationRunning || isNonAnimationCasting)
        {
            MagicEvent_StopFire?.Invoke();
            MagicEvent_EndCast?.Invoke();
        }
        isCastAnimationRunning = false;
        isNonAnimationCasting = false;
        EndSwingAnimation();
        EndAttckAnimation();
        EndWeaponSkillFireAnimation();
        EndWeaponSkillAnimation();
        if(isParryInvincibleApplied)
            EndDodgeInvincible_Parry();
        
        if(CurrentWeapon)
            CurrentWeapon.Stuck();
    }

    #endregion
    
    
    public void Recoil()
    {
        animator.SetTrigger(AnimHashContainer.Instance.RecoilHash);
    }

    public NewWeapon GetWeapon(int idx)
    {
        if(idx < 0 || idx >= equipped.Count)
            return null;
        return equipped[idx];
    }

    public void DeactivateCurrentWeapon()
    {
        if (CurrentWeapon) CurrentWeapon.Deactivate();
    }
    public void ActivateCurrentWeapon()
    {
        if (CurrentWeapon) CurrentWeapon.Activate();
    }

    /// <summary>
    /// Resumes firing after a reload when the trigger was held through it.
    /// </summary>
    public void OnCompleteReload()
    {
        if (attackButtonDownInputBuffer && CurrentWeapon.WieldType == EWieldType.ByTrigger)
        {
            CurrentWeapon.StartTrigger();
        }
    }

    /// <summary>
    /// Spawns the charging effect for the tier, raised by half the actor's height.
    /// </summary>
    public void OnStartCharge(int tier)
    {
        if (tier >= 0 && tier < chagingFxByTier.Length && chagingFxByTier[tier])
        {
            currentChargingFx = SpriteFx.Pool.Spawn(chagingFxByTier[tier], transform.position);
            currentChargingFx.SetBodyYPos(UnitAvatar.TopdownActor.size.y * 0.5f);
        }
    }

    public void OnStopCharge(int tier)
    {
        if (currentChargingFx)
        {
            currentChargingFx.Despawn();
            currentChargingFx = null;
        }
    }

    /// <summary>
    /// Replaces any completed-charge effect still showing before spawning the one for the new tier.
    /// </summary>
    public void OnCompleteCharge(int tier)
    {
        if (currentCompleteChargeFx && currentCompleteChargeFx.IsSpawned)
        {
            currentCompleteChargeFx.Despawn();
            currentCompleteChargeFx = null;
        }
        
        if (tier >= 0 && tier < completeChargeFxByTier.Length && completeChargeFxByTier[tier])
        {
            currentCompleteChargeFx = SpriteFx.Pool.Spawn(completeChargeFxByTier[tier], transform.position);

            currentCompleteChargeFx.SetBodyYPos(UnitAvatar.TopdownActor.size.y * 0.5f);
        }
    }

    /// <summary>
    /// Trigger weapons that stop the owner disable movement outright while firing;
    /// OnStopTriggerAttacking turns it back on.
    /// </summary>
    public void OnStartTriggerAttacking()
    {
        if (currentWieldEntity.speedWhenAttacking == EControlTypeWhenAttacking.Stop)
        {
            UnitAvatar.CanMove = false;
            UnitAvatar.Stop();
        }
    }

    public void OnStopTriggerAttacking()
    {
        if (currentWieldEntity.speedWhenAttacking == EControlTypeWhenAttacking.Stop)
        {
            UnitAvatar.CanMove = true;
        }
    }

    #region Mark Weapons Damaged while death

    /// <summary>
    /// Tints every weapon body and sub-weapon sprite to half grey on death; HandleRevive restores
    /// white.
    /// </summary>
    void HandleDie(DamageInstance damage)
    {
        foreach (var weapon in equipped)
        {
            if (weapon)
            {
                foreach (var weaponBody in weapon.weaponBodies)
                {
                    if (weaponBody.weaponSpriteRenderer)
                    {
                        weaponBody.weaponSpriteRenderer.color = new Color(0.5f, 0.5f, 0.5f);
                    }
                }
                
                if (weapon.SubWeapon && weapon.SubWeapon.weaponSpriteRenderer)
                {
                    weapon.SubWeapon.weaponSpriteRenderer.color = new Color(0.5f, 0.5f, 0.5f);
                }
            }
        }
    }

    void HandleRevive()
    {
        foreach (var weapon in equipped)
        {
            if (weapon)
            {
                foreach (var weaponBody in weapon.weaponBodies)
                {
                    if (weaponBody.weaponSpriteRenderer)
                    {
                        weaponBody.weaponSpriteRenderer.color = new Color(1f, 1f, 1f);
                    }
                }
                
                if (weapon.SubWeapon && weapon.SubWeapon.weaponSpriteRenderer)
                {
                    weapon.SubWeapon.weaponSpriteRenderer.color = new Color(1f, 1f, 1f);
                }
            }
        }
    }

    #endregion
    
    public void SetSortingOrderOfWeapon_InFrontOfOwner(int bodyIdx)
    {
        if (!CurrentWeapon)
        {
            return;
        }
        CurrentWeapon.SetSortingOrderOfWeapon_InFrontOfOwner(bodyIdx);
    }

    public void SetSortingOrderOfWeapon_BehindOwner(int bodyIdx)
    {
        if (!CurrentWeapon)
        {
            return;
        }
        CurrentWeapon.SetSortingOrderOfWeapon_BehindOwner(bodyIdx);
    }
    
    /// <summary>
    /// Flags the skill animation as running even when the weapon has no skill, so IsAttacking stays
    /// true until EndWeaponSkillAnimation.
    /// </summary>
    public void BeginWeaponSkillAnimation()
    {
        if (CurrentWeapon.WeaponSkill)
            CurrentWeapon.WeaponSkill.DoBeginWeaponSkillAnimation();
        isAttackSkillAnimationRunning.SetValue(true);
    }

    public void EndWeaponSkillAnimation()
    {
        if (isAttackSkillAnimationRunning.IsTrue())
        {
            if (CurrentWeapon.WeaponSkill)
                CurrentWeapon.WeaponSkill.DoEndWeaponSkillAnimation();
            isAttackSkillAnimationRunning.SetValue(false);
        }
    }

    public void BeginWeaponSkillFireAnimation()
    {
        if (isAttackSkillAnimationRunning.IsTrue() && CurrentWeapon.WeaponSkill)
            CurrentWeapon.WeaponSkill.DoBeginWeaponSkillFireAnimation();
    }

    public void EndWeaponSkillFireAnimation()
    {
        if (isAttackSkillAnimationRunning.IsTrue() && CurrentWeapon.WeaponSkill)
            CurrentWeapon.WeaponSkill.DoEndWeaponSkillFireAnimation();
    }

    public void MagicEventAnimation_BeginCast()
    {
        isCastAnimationRunning = true;
        MagicEvent_BeginCast?.Invoke();
    }

    /// <summary>
    /// Keeps the channeling flag set only while the magic reports channeling. Cancel, or a missing
    /// callback, fires the channeling-failed trigger.
    /// </summary>
    public void MagicEventAnimation_CheckChannelingMagic()
    {
        var isChannelingMagic = MagicEvent_IsChannelingMagic?.Invoke() ?? EChannelingType.Cancel;
        animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, isChannelingMagic == EChannelingType.Channeling);
        if (isChannelingMagic == EChannelingType.Cancel)
            animator.SetTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);
    }

    public void MagicEventAnimation_StartFire()
    {
        MagicEvent_StartFire?.Invoke( magicShoulder.swingPoint.position, aimedPosition);
    }
    
    /// <summary>
    /// A missing callback counts as not using magic.
    /// </summary>
    public void MagicEventAnimation_CheckUsingMagic()
    {
        var isUsingMagic = MagicEvent_IsUsingMagic?.Invoke() ?? false;
        animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, isUsingMagic);
    }

    public void MagicEventAnimation_StopFire()
    {
        MagicEvent_StopFire?.Invoke();
    }

    /// <summary>
    /// Ends the cast only if its animation was running, then clears every stored callback so later
    /// animation events call nothing.
    /// </summary>
    public void MagicEventAnimation_EndCast()
    {
        if (isCastAnimationRunning)
        {
            isCastAnimationRunning = false;
            MagicEvent_EndCast?.Invoke();
        }
        
        MagicEvent_BeginCast = null;
        MagicEvent_IsChannelingMagic = null;
        MagicEvent_StartFire = null;
        MagicEvent_IsUsingMagic = null;
        MagicEvent_StopFire = null;
        MagicEvent_EndCast = null;
    }

    /// <summary>
    /// Second calls are ignored until EndDodgeInvincible_Parry runs, which CancelAction also calls.
    /// </summary>
    public void StartDodgeInvincible_Parry()
    {
        if (isParryInvincibleApplied)
            return;
        isParryInvincibleApplied = true;
        UnitAvatar.StartDodgeInvincible(EDodgeInvincibleType.Parry);
    }

    public void EndDodgeInvincible_Parry()
    {
        if (!isParryInvincibleApplied) return;
        isParryInvincibleApplied = false;
        UnitAvatar.StopDodgeInvincible(EDodgeInvincibleType.Parry);
    }
}
