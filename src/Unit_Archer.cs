/*
 * Ranged unit that fires through a WeaponControllerSimple. StartAttack holds the attack button
 * toward the looking position, slows steering and may show a short warning line. StopAttack, or
 * CancelCurrentAction, releases the button and restores steering. Update keeps the warning line
 * and the weapon's aim in line with the looking position.
 */
using System.Collections.Generic;
using UnityEngine;

public class Unit_Archer : UnitAvatar
{
    [Header("Weapon")]
    public WeaponEntity defaultWeapon;


    [Header("공격 경고 시간")]
    public bool showAttackWarning = true;
    private UI_AOEWarning_RangeAttackLine warningInstance;
    public WeaponControllerSimple weaponController;

    protected override void Update()
    {
        base.Update();

        // A warning line despawned elsewhere is dropped here rather than moved.
        if(warningInstance)
        {
            if(warningInstance.IsSpawned)
            {
                var dir = (Vector3)CurrentLookingPosition - transform.position;
                // The line is 2 units long, pointing toward the looking position; if the unit
                // stands exactly on that point, the line has zero length.
                warningInstance.SetFromTo(transform.position, transform.position + (dir.normalized * 2f));
            }
            else
            {
                warningInstance = null;
            }
        }
        weaponController.aimedPositionClientside = CurrentLookingPosition;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Physical, fire, ice and lightning damage stats each get the unit's attack value before
        // the default weapon is equipped.
        AddCustomStat(ECustomStat.PhysicalDamage, attack);
        AddCustomStat(ECustomStat.FireDamage, attack);
        AddCustomStat(ECustomStat.IceDamage, attack);
        AddCustomStat(ECustomStat.LightningDamage, attack);

        weaponController.EquipWeapon(false, defaultWeapon.id);
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var considerations = base.SetAnimationTransition();
        // IDLE and MOVE switch on IsAvailableMoveByInput alone.
        considerations.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() =>
        {
            return IsAvailableMoveByInput;
        }), false));

        considerations.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;
        }), false));
        return considerations;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        
        if(warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

        steeringSpeed = 1f;
        StopAttack();
    }


    
    public void StartAttack(float expectedReleaseTriggerTime)
    {
        // Steering drops to 0.15 while the attack is held, and StopAttack puts it back to 1.
        attackPhase = EMonsterAttackPhase.Ready;
        weaponController.AttackButtonDown(CurrentLookingPosition - (Vector2)transform.position);

        steeringSpeed = 0.15f;
        
        if (showAttackWarning)
        {
            // Any earlier warning line is removed first, so at most one exists at a time.
            if (warningInstance != null)
            {
                warningInstance.Despawn();
                warningInstance = null;
            }

            // The line is shown when there is no CombatManager, or when it allows a warning for
            // this unit.
            if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            {
                var dir = (Vector3)CurrentLookingPosition - transform.position;
                warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + (dir.normalized * 2f), AOEWarningFactory.HostileWarningColor,
                    expectedReleaseTriggerTime);
            }
        }
    }

    public void StopAttack()
    {
        attackPhase = EMonsterAttackPhase.None;
        weaponController.AttackButtonUp();
        steeringSpeed = 1f;
    }
}
