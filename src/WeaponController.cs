using System;
using UnityEngine;
using Mirror;

/// <summary>
/// Weapon controller of the WeaponBasic weapons: the weapon in hand sits on the shoulder, and a
/// weapon skill runs as a sub action that swaps in its own animator controller until it stops.
/// </summary>
public class WeaponController : NetworkBehaviour
{
    [Header("Shoulder")]
    public WeaponShoulder shoulder;
    public WeaponShoulder subShoulder;

    [Header("Animator")]
    public Animator animator;

    public UnitAvatar UnitAvatar { get; private set; }

    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnBasicAttack;
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnDashAttack;

    public event Action<int> OnBeginAttackAnimation;
    public event Action<WeaponSkillSubAction> OnBeginSubAction;
    public event Action<WeaponSkillSubAction> OnEndSubAction;

    private WeaponSkillSubAction currentSubAction;
    private RuntimeAnimatorController weaponAnimationController;

    void Awake()
    {
        UnitAvatar = GetComponent<UnitAvatar>();
        if (animator) weaponAnimationController = animator.runtimeAnimatorController;
    }

    /// <summary>
    /// The active weapon that WeaponBasic.Activate placed on this controller's shoulder.
    /// </summary>
    public WeaponBasic CurrentWeaponInHand
    {
        get
        {
            if (!shoulder) return null;

            foreach (var weapon in shoulder.GetComponentsInChildren<WeaponBasic>())
            {
                if (weapon.IsActivate && weapon.Owner == this) return weapon;
            }
            return null;
        }
    }

    public bool HasWeapon()
    {
        return CurrentWeaponInHand != null;
    }

    public bool CheckCurrentWeaponType(EWeaponType type)
    {
        WeaponBasic weapon = CurrentWeaponInHand;
        return weapon && weapon.Entity && weapon.Entity.wieldEntity && weapon.Entity.wieldEntity.weaponType == type;
    }

    public bool IsAttacking
    {
        get
        {
            WeaponBasic weapon = CurrentWeaponInHand;
            return weapon && weapon.IsAttacking;
        }
    }

    public bool IsDoingSubAction => currentSubAction != null;

    /// <summary>
    /// Animation event: a swing of the weapon in hand begins.
    /// </summary>
    public void BeginAttackAnimation(int swingId)
    {
        WeaponBasic weapon = CurrentWeaponInHand;
        if (weapon) weapon.BeginAttackAnimation();
        OnBeginAttackAnimation?.Invoke(swingId);
    }

    public void EndAttackAnimation()
    {
        WeaponBasic weapon = CurrentWeaponInHand;
        if (weapon) weapon.EndAttackAnimation();
    }

    /// <summary>
    /// Starts a weapon skill: the sub action is bound to this controller and spawned, which
    /// connects it to the weapon and swaps the animator controller (WeaponSkillSubAction
    /// .OnStartClient). A running sub action is stopped first.
    /// </summary>
    [Server]
    public void DoWeaponSubAction(WeaponSkillSubAction subAction)
    {
        if (!subAction) return;

        if (currentSubAction) NetworkServer.Destroy(currentSubAction.gameObject);

        if (animator) weaponAnimationController = animator.runtimeAnimatorController;

        currentSubAction = subAction;
        subAction.controller = this;

        WeaponBasic weapon = CurrentWeaponInHand;
        if (weapon) weapon.OnCreateSubAction(subAction);

        OnBeginSubAction?.Invoke(subAction);
        NetworkServer.Spawn(subAction.gameObject, connectionToClient);
    }

    /// <summary>
    /// Called by a sub action when it stops: the weapon's own animator controller comes back and
    /// the sub action is over.
    /// </summary>
    public void RestoreWeaponAnimation()
    {
        if (animator)
        {
            animator.runtimeAnimatorController = weaponAnimationController;
            animator.Rebind();
            animator.Update(0f);
        }

        if (currentSubAction)
        {
            WeaponSkillSubAction ended = currentSubAction;
            currentSubAction = null;
            OnEndSubAction?.Invoke(ended);
        }
    }

    /// <summary>
    /// Stops the swing and the running sub action.
    /// </summary>
    public void CancelAction()
    {
        if (animator && animator.runtimeAnimatorController)
        {
            animator.SetTrigger(AnimHashContainer.Instance.StuckHash);
            animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
        }

        WeaponBasic weapon = CurrentWeaponInHand;
        if (weapon)
        {
            weapon.EndAttackAnimation();
            weapon.Stuck();
        }

        if (currentSubAction && isServer)
        {
            currentSubAction.RpcStop();
            NetworkServer.Destroy(currentSubAction.gameObject);
        }
    }
}
