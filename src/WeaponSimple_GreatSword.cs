using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Great sword: the attack button runs the basic combo (or a dash attack), holding the sub button
/// charges the sweep (the whirlwind special attack), which fires once sweepTimer has run. Its
/// addons switch the flags below.
/// </summary>
public class WeaponSimple_GreatSword : WeaponSimple
{
    [Header("Sweep")]
    /// <summary>
    /// Hold time of the sub button before the sweep fires.
    /// </summary>
    public Timer sweepTimer = new Timer(0.5f, false);

    /// <summary>
    /// Quick sweep halves the hold time, super quick sweep fires at once.
    /// </summary>
    public bool quickSweep;
    public bool superQuickSweep;

    /// <summary>
    /// Long charge lets the sweep keep charging past the hold time, up to twice as long, for a
    /// stronger sweep (longChargeDamagePercent more special damage at the full long charge).
    /// </summary>
    public bool longCharge;
    public int longChargeDamagePercent = 50;

    /// <summary>
    /// Rapid whirlwind uses the fast whirlwind animation (SweepNum 1), double whirlwind spins a
    /// second time right after the first (SweepNum 2).
    /// </summary>
    public bool rapidWhirlwind;
    public bool doubleWhirlwind;

    [Header("Combo")]
    /// <summary>
    /// Triple combo makes the third basic swing the combo finisher.
    /// </summary>
    public bool tripleCombo;

    [Header("Outside Bonus")]
    /// <summary>
    /// The sweep's outer swings (index 1 and up) deal outsideBonusPercent more damage.
    /// </summary>
    public bool outsideBonus;
    public int outsideBonusPercent = 30;

    private bool isSweepCharging;
    private float longChargeRatio;
    private int defaultFinalComboIdx;

    protected override void Awake()
    {
        base.Awake();
        defaultFinalComboIdx = finalComboIdx;
    }

    void Update()
    {
        if (!isServer || !owner) return;

        finalComboIdx = tripleCombo ? 2 : defaultFinalComboIdx;

        if (isSweepCharging)
        {
            float rate = superQuickSweep ? 0f : (quickSweep ? 0.5f : 1f);
            if (rate <= 0f)
            {
                FireSweep();
            }
            else
            {
                if (sweepTimer.Ratio < 1f)
                {
                    sweepTimer.Update(Time.deltaTime / rate);
                }
                else if (longCharge)
                {
                    longChargeRatio = Mathf.Clamp01(longChargeRatio + Time.deltaTime / (sweepTimer.time * rate));
                }

                owner.NetworkchargingRatioForUI = longCharge ? (sweepTimer.Ratio + longChargeRatio) * 0.5f : sweepTimer.Ratio;

                // Without long charge the sweep fires as soon as the hold time is reached; with it,
                // on release or at the full long charge.
                if (sweepTimer.Ratio >= 1f && (!longCharge || longChargeRatio >= 1f))
                {
                    FireSweep();
                }
            }
        }
    }

    void FireSweep()
    {
        isSweepCharging = false;
        owner.SetAnimationBool(AnimHashContainer.Instance.IsChargingHash, false);
        owner.NetworkchargingRatioForUI = 0f;

        int sweepNum = doubleWhirlwind ? 2 : (rapidWhirlwind ? 1 : 0);
        owner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, sweepNum);
        owner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
    }

    void StopSweepCharge()
    {
        isSweepCharging = false;
        sweepTimer.Ratio = 0f;
        longChargeRatio = 0f;
        if (owner)
        {
            owner.SetAnimationBool(AnimHashContainer.Instance.IsChargingHash, false);
            owner.NetworkchargingRatioForUI = 0f;
        }
    }

    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        if (isSweepCharging) return;

        bool canBuffer = owner.currentWeaponSwing == -1 || owner.allowedInputBufferName.Equals("ATTACK", StringComparison.OrdinalIgnoreCase);
        if (!canBuffer) return;

        owner.NetworkattackDirection = owner.aimedPositionClientside - owner.transform.position;
        if (dashAttack > 0 && isDashAttackAvailable >= 1)
        {
            owner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
        }
        else
        {
            owner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
        }
    }

    public override void SubAttackButtonDown()
    {
        base.SubAttackButtonDown();

        bool canBuffer = owner.currentWeaponSwing == -1 || owner.allowedInputBufferName.Equals("SWEEP", StringComparison.OrdinalIgnoreCase);
        if (!canBuffer || isSweepCharging) return;

        isSweepCharging = true;
        sweepTimer.Ratio = 0f;
        longChargeRatio = 0f;
        owner.SetAnimationBool(AnimHashContainer.Instance.IsChargingHash, true);
    }

    public override void SubAttackButtonUp()
    {
        base.SubAttackButtonUp();

        // A long charge released after the hold time sweeps with what it has gathered; an early
        // release cancels the sweep.
        if (isSweepCharging && longCharge && sweepTimer.Ratio >= 1f)
        {
            FireSweep();
        }
        else if (isSweepCharging)
        {
            StopSweepCharge();
        }
    }

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        StopSweepCharge();
    }

    public override int GetAdditionalSpecialAttackDamagePercent(int idx)
    {
        int bonus = base.GetAdditionalSpecialAttackDamagePercent(idx);

        if (longCharge)
        {
            bonus += Mathf.RoundToInt(longChargeDamagePercent * longChargeRatio);
        }

        if (outsideBonus && idx >= 1)
        {
            bonus += outsideBonusPercent;
        }

        return bonus;
    }

    public override void StartSpecialAttackAnimation(int idx)
    {
        base.StartSpecialAttackAnimation(idx);
        sweepTimer.Ratio = 0f;
    }

    public override void EndAttackAnimation()
    {
        base.EndAttackAnimation();
        longChargeRatio = 0f;
    }
}
