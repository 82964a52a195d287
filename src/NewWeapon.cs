/*
 * Runs one weapon of a NewWeaponController. Equip binds the weapon to the controller and spawns
 * its weapon skill, and Activate parents it to the owner's shoulder. Attacks come either from the
 * owner's animator or from a held trigger, which Update ticks every frame. Fire spends a round
 * when a magazine is set, then starts a coroutine that rolls damage, adds the owner's bonus stats
 * and hands the attack to the chosen fire data. Stuck is the common stop used by Deactivate and
 * Reload: it ends swing input, the trigger and any pending fire coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weapon of the NewWeaponController. Swing weapons attack through the owner's animator (the
/// swing events call Fire); trigger weapons run while the trigger is held (OnTriggeredUpdate).
/// A weapon with a magazine fires one round per attack and reloads over reloadTimer.
/// </summary>
public class NewWeapon : MonoBehaviour
{
    [Header("Entity")]
    [SerializeField] private WeaponEntity entity;
    public WeaponEntity Entity => entity;

    [Header("Damage")]
    public float minimumDamage = 5f;
    public float maximumDamage = 10f;

    [Header("Body")]
    public NewWeaponBody[] weaponBodies = new NewWeaponBody[0];
    public Transform firePoint;
    [SerializeField] private SubWeapon subWeapon;
    public SubWeapon SubWeapon => subWeapon;

    [Header("Skill")]
    public WeaponSkill weaponSkillPrefab;
    public WeaponSkill WeaponSkill { get; private set; }

    [Header("Fire")]
    public NewWeaponFireData[] fireDatas = new NewWeaponFireData[0];

    [Header("Trigger")]
    [SerializeField] private Timer triggerAttackingTimer = new Timer(1f, false);
    /// <summary>
    /// Bound to the owner's OnStopTriggerAttacking while equipped; a trigger weapon calls it when
    /// its trigger attack ends.
    /// </summary>
    public Action onStopTriggerAttacking;

    [Header("Reload")]
    /// <summary>
    /// 0 means the weapon never reloads.
    /// </summary>
    public int magazineSize = 0;
    public Timer reloadTimer = new Timer(1f, false);
    /// <summary>
    /// Rounds left. It is filled to magazineSize in Awake and when a reload finishes, and Fire
    /// lowers it by one. It is ignored when magazineSize is 0.
    /// </summary>
    private int currentAmmo;

    public NewWeaponController Owner { get; private set; }
    public Vector2 AimedPosition { get; private set; }
    public bool IsActivate { get; private set; }
    public bool IsAttackInput { get; private set; }
    public bool IsAttacking { get; private set; }
    public bool IsAttackingTriggerActivated { get; private set; }
    public bool IsReloading { get; private set; }

    protected Timer TriggerAttackingTimer => triggerAttackingTimer;
    public int FireDataCount => fireDatas.Length;
    /// <summary>
    /// A weapon without an entity or wield entity counts as a swing weapon.
    /// </summary>
    public EWieldType WieldType => entity && entity.wieldEntity ? entity.wieldEntity.wieldType : EWieldType.BySwing;
    public bool NeedToReload => magazineSize > 0 && currentAmmo <= 0;

    private Coroutine attackCoroutine;

    protected virtual void Awake()
    {
        currentAmmo = magazineSize;

        var animator = GetComponentInChildren<Animator2D_Basic>();
        if (animator)
        {
            // Installs the subclass's extra transitions on the first Animator2D_Basic found among
            // the weapon's children, if there is one.
            animator.SetTemporaryTransition(GetTransitions(animator));
        }
    }

    protected virtual void Update()
    {
        // Nothing runs while the weapon is unequipped, so an unowned weapon's trigger time and
        // reload are frozen.
        if (!Owner) return;

        if (IsAttackingTriggerActivated)
        {
            // The trigger timer counts held time only while the trigger is active. Subclasses read
            // it through TriggerAttackingTimer.
            triggerAttackingTimer.AddTimer(Time.deltaTime);
            OnTriggeredUpdate();
        }

        // A finished reload fills the magazine completely, whatever was left in it, and then
        // notifies the owner.
        if (IsReloading && reloadTimer.Update(Time.deltaTime))
        {
            IsReloading = false;
            currentAmmo = magazineSize;
            Owner.OnCompleteReload();
        }
    }

    /// <summary>
    /// The weapon's own animator transitions; subclasses add their states.
    /// </summary>
    protected virtual List<FSMTransitionMetadata> GetTransitions(Animator2D_Basic animator)
    {
        return new List<FSMTransitionMetadata>();
    }

    //---------- equip

    public void Equip(NewWeaponController owner)
    {
        Owner = owner;
        // Lets a trigger weapon tell the owner that its trigger attack ended. Unequip clears it.
        onStopTriggerAttacking = owner.OnStopTriggerAttacking;

        // The skill is spawned only once, so re-equipping while the skill still exists keeps that
        // skill.
        if (weaponSkillPrefab && !WeaponSkill)
        {
            WeaponSkill = Instantiate(weaponSkillPrefab);
            WeaponSkill.SetMainWeapon(this);
            WeaponSkill.Equip();
        }
        // A newly equipped weapon stays hidden until the controller calls Activate.
        Deactivate();
    }

    public void Unequip()
    {
        // Deactivates first, so attacks stop while the skill and the owner are still set. Then the
        // skill is torn down, the weapon is unparented and both owner links are cleared.
        Deactivate();
        if (WeaponSkill)
        {
            WeaponSkill.Unequip();
            WeaponSkill.Destroy();
            WeaponSkill = null;
        }
        transform.SetParent(null);
        onStopTriggerAttacking = null;
        Owner = null;
    }

    /// <summary>
    /// Shows the weapon on the owner's shoulder. Repeat calls do nothing.
    /// </summary>
    public void Activate()
    {
        if (IsActivate) return;
        IsActivate = true;

        gameObject.SetActive(true);
        // Requires Equip first, because the shoulder comes from Owner.
        transform.SetParent(Owner.shoulder.transform);
        // Resets the local transform so the weapon sits exactly on the shoulder, wherever it was
        // before.
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;

        if (subWeapon) subWeapon.Activate();
        if (WeaponSkill) WeaponSkill.Activate();
        OnActivate();
    }

    public void Deactivate()
    {
        // An already inactive weapon is only hidden and skips the stop hooks. This is the path
        // Equip takes for a weapon that was never activated.
        if (!IsActivate)
        {
            gameObject.SetActive(false);
            return;
        }
        IsActivate = false;

        // Attacks are stopped before the subclass, sub weapon and skill hear of the deactivation.
        Stuck();
        OnDeactivate();
        if (subWeapon) subWeapon.Deactivate();
        if (WeaponSkill) WeaponSkill.Deactivate();
        gameObject.SetActive(false);
    }

    protected virtual void OnActivate() { }
    protected virtual void OnDeactivate() { }

    public void Aim(Vector3 position)
    {
        AimedPosition = position;
    }

    //---------- swing attack

    public virtual void StartAttack()
    {
        IsAttackInput = true;
        OnNormalAttack();
    }

    /// <summary>
    /// Asks the owner's animator for the next swing.
    /// </summary>
    protected virtual void OnNormalAttack()
    {
        // Only raises the animator trigger. The hits come later, when the swing events call Fire.
        Owner.animator.SetTrigger(AnimHashContainer.Instance.AttackHash);
    }

    public void StopAttack()
    {
        // The guard keeps OnStopAttack from running twice, for example when Stuck follows a
        // release.
        if (!IsAttackInput) return;
        IsAttackInput = false;
        OnStopAttack();
    }

    protected virtual void OnStopAttack() { }

    public void BeginAttackAnimation()
    {
        IsAttacking = true;
    }

    public virtual void EndAttackAnimation()
    {
        IsAttacking = false;
    }

    public void Stuck()
    {
        // Swing input, trigger and fire coroutine are all ended, and IsAttacking is cleared
        // without waiting for EndAttackAnimation.
        StopAttack();
        StopTrigger();
        StopFire();
        IsAttacking = false;
    }

    //---------- trigger attack

    public void StartTrigger()
    {
        if (IsAttackingTriggerActivated) return;
        IsAttackingTriggerActivated = true;
        // The owner is notified before the subclass hook runs.
        Owner.OnStartTriggerAttacking();
        OnStartTrigger();
    }

    public void StopTrigger()
    {
        if (!IsAttackingTriggerActivated) return;
        IsAttackingTriggerActivated = false;
        OnStopTrigger();
    }

    protected virtual void OnStartTrigger() { }

    protected virtual void OnStopTrigger() { }

    protected virtual void OnTriggeredUpdate() { }

    //---------- reload

    public void Reload()
    {
        // Skips weapons without a magazine, a reload already in progress and a full magazine.
        if (magazineSize <= 0 || IsReloading || currentAmmo >= magazineSize) return;

        // Any attack in progress is cut off before the reload begins.
        Stuck();
        IsReloading = true;
        reloadTimer.SetTimer(0f);
    }

    //---------- fire

    public NewWeaponFireData GetFireData(int id)
    {
        if (fireDatas.Length == 0) return null;
        // An out-of-range id falls back to the first fire data. Only an empty array gives null.
        if (id < 0 || id >= fireDatas.Length) return fireDatas[0];
        return fireDatas[id];
    }

    public void Fire(int fireId, Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget = null, float attackDashScale = 1f)
    {
        if (magazineSize > 0)
        {
            // With the magazine empty the attack is dropped and no coroutine starts.
            if (currentAmmo <= 0) return;
            currentAmmo--;
        }

        // Only the latest coroutine is kept, so StopFire can stop just the most recent fire.
        attackCoroutine = StartCoroutine(CreateAttackCoroutine(fireId, position, rotation, sharedTarget, attackDashScale));
    }

    public void StopFire()
    {
        if (attackCoroutine != null)
        {
            StopCoroutine(attackCoroutine);
            attackCoroutine = null;
        }
    }

    /// <summary>
    /// Damage is the rolled weapon damage plus the weapon and basic-attack bonus percents of the
    /// rolled base (base 10, +20 and +30 gives 15).
    /// </summary>
    protected virtual IEnumerator CreateAttackCoroutine(int fireId, Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        NewWeaponFireData fireData = GetFireData(fireId);
        if (!fireData || !Owner) yield break;

        // From and to are lowered by the wield entity's shoulder height, and the start point by
        // another 0.05.
        float height = entity && entity.wieldEntity ? entity.wieldEntity.shoulderPosition.y : 0f;
        float localHeight = 0.05f;

        float dmg = RequestDamage();
        // The weapon bonus is clamped at -100, so on its own it can at most cancel the base. For
        // example, base 10 with -150 gives 10 - 10 = 0 before the basic-attack bonus, which is not
        // clamped.
        float weaponBonus = Mathf.Max(-100f, Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus));
        float additional = dmg * weaponBonus / 100f;
        additional += dmg * Owner.UnitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus) / 100f;

        // The direction runs from the owner to the aimed point and is added to position, so the
        // attack runs parallel to the owner's aim even when fired from elsewhere.
        Vector3 aimedDirection = (Vector3)AimedPosition - Owner.transform.position;
        RequestCreateAttack(Owner, fireData, dmg + additional, position, position + aimedDirection, height, localHeight, sharedTarget, attackDashScale);
    }

    protected virtual void RequestCreateAttack(NewWeaponController owner, NewWeaponFireData currentFireData, float damage, Vector3 position, Vector3 aimedPosition, float height, float localHeight, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        // A positive dash scale shakes the camera at the owner. A scale of 0 or less fires without
        // shaking.
        if (attackDashScale > 0f)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, currentFireData.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
        }

        Vector3 from = position - new Vector3(0f, height + localHeight, 0f);
        Vector3 to = aimedPosition - new Vector3(0f, height, 0f);
        // OnAttack is passed as the hit callback, so subclasses can react to each victim.
        currentFireData.CreateAttack(EDamageFromType.DirectAttack, damage, "Weapon_BasicAttack", true, owner.UnitAvatar, from, to, height, null, sharedTarget, attackDashScale, OnAttack);
    }

    protected virtual void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile) { }

    public float RequestDamage()
    {
        float min = minimumDamage;
        float max = maximumDamage;
        if (Owner && Owner.UnitAvatar)
        {
            // FinalWeaponDamage scales both ends of the range. Min 5 and max 10 with +50 become
            // 7.5 and 15, and the uniform roll lands between them.
            float finalBonus = Owner.UnitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
            min += min * finalBonus;
            max += max * finalBonus;
        }
        return Mathf.Lerp(min, max, UnityEngine.Random.Range(0f, 1f));
    }

    //---------- sorting

    public void SetSortingOrderOfWeapon_InFrontOfOwner(int bodyIdx)
    {
        // An invalid body index, or a body without a sorting group, is ignored. Order 1 draws the
        // weapon in front of the owner.
        if (bodyIdx >= 0 && bodyIdx < weaponBodies.Length && weaponBodies[bodyIdx].sortingGroup)
            weaponBodies[bodyIdx].sortingGroup.sortingOrder = 1;
    }

    public void SetSortingOrderOfWeapon_BehindOwner(int bodyIdx)
    {
        // Same checks as above, but order -1 draws the weapon behind the owner.
        if (bodyIdx >= 0 && bodyIdx < weaponBodies.Length && weaponBodies[bodyIdx].sortingGroup)
            weaponBodies[bodyIdx].sortingGroup.sortingOrder = -1;
    }
}
