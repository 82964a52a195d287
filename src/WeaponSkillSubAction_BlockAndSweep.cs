/*
 * Extends blocking with a sweep, offered as a second micro action. While the block input is held
 * and the guard is up, attack input triggers the attack animation. Fire then spawns the attack at
 * the avatar and applies an optional buff.
 */
using UnityEngine;

public class WeaponSkillSubAction_BlockAndSweep : WeaponSkillSubAction_Block
{
    #region Sweep Variables

    [Header("Buff")]
    public float             sweepCost      = 30f;

    [Header("Sweep")]
    public LocalizedString needShieldValueText = new LocalizedString("UI_NeedShieldGuage");

    /// <summary>
    /// True only between StartSubActionInput and StopSubActionInput, so sweeps need the block input
    /// held.
    /// </summary>
    private bool inputBuffer;

    public CharacterBuff      buffPrefab;

    public override int GetMicroActionsCount() { return 2; }

    public override MicroActionInformation GetMicroActionInformation(int idx)
    {
        // Index 0 gives the block information; 1 or higher gives the sweep information.
        if (idx >= 1) return sweepActionInformation;
        return base.GetMicroActionInformation(idx);
    }
        
    public bool CanSweep(UnitAvatar avatar)
    {
        // The reduction is a percentage: a cost of 30 with 20 reduction gives 30 × 80 / 100 = 24.
        float cost = sweepCost * (100f - Weapon.Avatar.GetCustomStat(ECustomStat.SweepCostReduction)) / 100f;
                
        return true;
    }
    #endregion

    public MicroActionInformation sweepActionInformation = new MicroActionInformation();
        
    #region Actions
    public override void StartSubActionInput()
    {
        base.StartSubActionInput();
        inputBuffer = true;
    }

    public override void StopSubActionInput()
    {
        base.StopSubActionInput();
        inputBuffer = false;
    }

    public override void StartAttackInput()
    {
        base.StartAttackInput();
        var avatar = Weapon.Avatar;
            
        if (avatar.isGuardEnabled && inputBuffer && CanSweep(avatar))
        {
            float cost = sweepCost * (100f- Weapon.Avatar.GetCustomStat(ECustomStat.SweepCostReduction)) / 100f;
                    
            Weapon.Owner.animator.SetTrigger(AnimHashContainer.Instance.AttackHash);
        }
    }

    public override ProjectileBase Fire(int fireId, Vector3 position, Vector3 rotation, System.Collections.Generic.List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        // The passed position is replaced with the avatar's, so the sweep is centred on the
        // wielder. The buff below is applied whether or not an attack came back.
        ProjectileBase attackInstance = base.Fire(fireId, Weapon.Avatar.transform.position, rotation, sharedTarget, attackDashScale);
        if (buffPrefab)
        {
            Weapon.Avatar.ApplyBuff<CharacterBuff>(buffPrefab, 1f, null, true);
        }

        return attackInstance;
    }

    #endregion
}
