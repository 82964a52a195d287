/*
 * Pairs a serializable display record (icon, localized name, description, command formula) with an
 * abstract networked sub-action that drives a weapon's alternate behaviour. When a client starts
 * the object, the base asks the subclass to hook into the weapon, swaps the controller's animator
 * to the sub-action's controller, and then opens input. Stopping unhooks the weapon and restores
 * its animation. Input arrives through empty virtual hooks that subclasses override. Fire passes
 * through CreateAttack, which picks a base damage, adds percentage stat bonuses and asks the
 * subclass for fire data by id before calling RequestCreateAttack. All of this reads the weapon
 * through the synchronized controller, so that reference must be set before the client starts.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Random = System.Random;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// 패시브 스킬, 서브 액션을 만들 때 참고해서 만들면 됩니다.
/// </summary>
[Serializable]
public class MicroActionInformation
{
    public Sprite  icon;
    public LocalizedString name = new LocalizedString("");
    public LocalizedString description = new LocalizedString("");

    public LocalizedString commandFormula = new LocalizedString("");

    /// <summary>
    /// Gives every text field a fresh empty LocalizedString and no icon, so a default-constructed
    /// record never holds null text.
    /// </summary>
    public MicroActionInformation()
    {
        name = new LocalizedString("");
        description = new LocalizedString("");
        commandFormula = new LocalizedString("");
        icon = null;
    }

    /// <summary>
    /// Stores the arguments exactly as passed, with no null replacement, unlike the default
    /// constructor.
    /// </summary>
    public MicroActionInformation(LocalizedString name, LocalizedString description, Sprite icon, LocalizedString commandFormula)
    {
        this.name = name;
        this.description = description;
        this.icon = icon;
        this.commandFormula = commandFormula;
    }

    /// <summary>
    /// The base version ignores all three parameters and returns only the localized description.
    /// </summary>
    public virtual string GetDescriptionString(bool calculateWithWeaponDamage, int minDamage, int maxDamage)
    {
        return description.ToString();
    }
}

public abstract class WeaponSkillSubAction : NetworkBehaviour
{
    #region Public Enumeration

    /// <summary>
    /// Chooses which weapon damage figure CreateAttack starts from. Avg is the zero value and so
    /// the default for a fresh field; it falls to the branch that calls RequestDamage.
    /// </summary>
    public enum EDamage
    {
        Avg = 0,
        Min = 1,
        Max = 2,
    }
    
    #endregion

    #region PublicDataField

    public EDamage                 damageCalculate;

    /// <summary>
    /// Trigger 기반으로 동작.
    /// </summary>
    public RuntimeAnimatorController subActionAnimationController;

    /// <summary>
    /// 팻 대쉬 어택이면 true, 평타면 false
    /// </summary>
    public bool useDashAttackDamageBonus = false;

    /// <summary>
    /// Mirror copies the server's value to clients, and Weapon and both client start and stop
    /// callbacks dereference it.
    /// </summary>
    [SyncVar]
    public WeaponController controller;

    public MicroActionInformation subActionInformation = new MicroActionInformation();

    /// <summary>
    /// Subscribers are added last to the attack delegate chain built in RequestCreateAttack, after
    /// the weapon's basic handler and this object's OnAttack.
    /// </summary>
    public event Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;
    
    #endregion

    #region ProtectedDataField

    /// <summary>
    /// Subclasses test this to ignore input once the sub-action is over; nothing in this class sets
    /// it.
    /// </summary>
    protected bool isSubActionEnd = false;
    protected int  level          = 0;

    #endregion

    #region Methods

    public void SetLevel(int level)
    {
        this.level = level;
    }
    
    /// <summary>
    /// Called from OnStartClient before the animator swap and before input starts, so hooks are in
    /// place for the first input. DisconnectWeapon is its counterpart in OnStopClient.
    /// </summary>
    protected abstract void ConnectWeapon();

    protected abstract void DisconnectWeapon();

    /// <summary>
    /// A null result makes CreateAttack return null without attacking.
    /// </summary>
    protected abstract NewWeaponFireData GetFireData(int id);
    
    #endregion

    #region Virutal Method
    
    /// <summary>
    /// One micro action by default; GetMicroActionInformation below ignores its index and always
    /// returns subActionInformation.
    /// </summary>
    public virtual int GetMicroActionsCount()
    {
        return 1;
    }
    
    public virtual MicroActionInformation GetMicroActionInformation(int idx)
    {
        return subActionInformation;
    }

    /// <summary>
    /// 스킬을 플레이어에게 장착할 수 있는 상황인지 체크합니다.
    /// </summary>
    public virtual bool CanSubAction(WeaponBasic weapon)
    {
        if (weapon == null) return false;
        return true;
    }

    #endregion

    public WeaponBasic Weapon
    {
        get
        {
            // Uses Unity's object truthiness, so a destroyed controller also yields null. The
            // weapon is looked up again on every access.
            if (!controller) return null;
            return controller.CurrentWeaponInHand;
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        UnityEngine.Debug.Log("Start Sub Action");
        ConnectWeapon();
        // Rebind resets the animator onto the new controller, and Update(0f) evaluates it without
        // advancing time, so the pose matches before StartSubActionInput sets any parameters.
        controller.animator.runtimeAnimatorController = subActionAnimationController;
        controller.animator.Rebind();
        controller.animator.Update(0f);
        StartSubActionInput();
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        UnityEngine.Debug.Log("Stop Sub Action");
        DisconnectWeapon();
        controller.RestoreWeaponAnimation();
    }

    /// <summary>
    /// Sent by the server and run on each client, where it behaves like releasing the sub-action
    /// input.
    /// </summary>
    [ClientRpc]
    public void RpcStop()
    {
        UnityEngine.Debug.Log("Rpc Stop", this);
        StopSubActionInput();
    }

    #region Action Input

    public virtual void StartAttackInput() { }

    public virtual void StopAttackInput() { }
        
    public virtual void StartSubActionInput() { }

    public virtual void StopSubActionInput() { }

    public virtual void BeginSubAction() { }

    public virtual void EndSubAction() { }

    #endregion

    #region ReWrite

    /// <summary>
    /// Overrides can alter the arguments before this point; BlockAndSweep replaces the position
    /// with the avatar's.
    /// </summary>
    public virtual ProjectileBase Fire(int fireId, Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        return CreateAttack(fireId, position, rotation, sharedTarget, attackDashScale);
    }

    protected virtual ProjectileBase CreateAttack(int fireId, Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        float estimatedShoulderPosHeight = Weapon.Entity.wieldEntity.shoulderPosition.y;

        float estimatedLocalPosHeight = 0f;
        
        float damage = 0f;
        switch (damageCalculate)
        {
            case EDamage.Min:
                damage = Weapon.CalculatedMinimumDamage;
                break;
            case EDamage.Max:
                damage = Weapon.CalculatedMaximumDamage;
                break;
                
            default:
                damage = Weapon.RequestDamage();
                break;
        }
        float baseDamage =  damage;
        float attackBonus = 0f;
        
        // 큰 데미지 보너스(몇%만큼 높아지는지를 나타냄.) 
        float weaponDamageBonus = Weapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus);
        // Clamping at -100 keeps this term from taking away more than the base: base 50 with a
        // -150 stat is treated as -100, so this term adds -50.
        if (weaponDamageBonus < -100) {
            weaponDamageBonus = -100;
        }
        attackBonus += baseDamage * weaponDamageBonus / 100;
        
        // The dash and basic bonuses are alternatives, and both add percentages of the same base
        // rather than compounding. For example, base 40 with weapon bonus 25 and basic bonus 10
        // gives 10 + 4 = 14, so 54 reaches RequestCreateAttack.
        if (useDashAttackDamageBonus)
        {
            attackBonus += baseDamage * (Weapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.DashAttackDamageBonus) / 100);
        }
        else
        {
            attackBonus += baseDamage * (Weapon.Owner.UnitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus) / 100);
        }
        
        Vector3 aimedPositionVec = Weapon.AimedPosition;
        
        NewWeaponFireData newFireData = GetFireData(fireId);
        if(newFireData)
            return RequestCreateAttack(Weapon.Owner, newFireData, baseDamage + attackBonus, position, aimedPositionVec, estimatedShoulderPosHeight, estimatedLocalPosHeight, sharedTarget, attackDashScale);
        return null;
    }
    
    /// <summary>
    /// Camera shake happens only for a positive dash scale, with its strength taken from the fire
    /// data and fixed timing values.
    /// </summary>
    ProjectileBase RequestCreateAttack(WeaponController owner, NewWeaponFireData currentFireData, float damage, Vector3 position, Vector3 aimedPosition, float height, float localHeight, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        if (attackDashScale > 0f)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, 
                EShakeCameraType.Continous,
                currentFireData.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
        }

        // Handler order is the weapon's basic handler, then this sub-action's OnAttack, then any
        // external onAttack subscribers.
        Action<CombatBehaviour, DamageInstance, ProjectileBase> atkActions = null;
        atkActions += Weapon.OnAttack_Basic;
        atkActions += OnAttack;
        
        if(onAttack != null)
            atkActions += onAttack;

        return null;
    }

    /// <summary>
    /// Empty by default; it is the second handler in the chain built in RequestCreateAttack.
    /// </summary>
    protected virtual void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        
    }
    
    #endregion
}
