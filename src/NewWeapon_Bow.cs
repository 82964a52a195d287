/*
 * Implements a charged bow whose charge rises through tiers, one per fire data entry, while the
 * trigger is held, and fires the tier reached when the trigger is released. The charge callbacks
 * are hooked to the owner on activation and unhooked on deactivation. Extra animator state machine
 * transitions move the bow between idle, charging, firing and cancelled charging.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewWeapon_Bow : NewWeapon
{
    public Action<int> onStartCharge;
    public Action<int> onCompleteCharge;
    public Action<int> onStopCharge;

    private int currentChargingTier;

    private Trigger fireAnimationTrigger = new Trigger();

    /// <summary>
    /// Reads zero whenever the trigger is not held, so any gauge built on it empties on release.
    /// </summary>
    public float ChargingRatio => IsAttackingTriggerActivated ? TriggerAttackingTimer.Ratio : 0f;

    protected override List<FSMTransitionMetadata> GetTransitions(Animator2D_Basic animator)
    {
        List<FSMTransitionMetadata> list = base.GetTransitions(animator);
        list.Add(new FSMTransitionMetadata("IDLE", "CHARGING", new FSMTransitionCriteria(() => IsAttackingTriggerActivated)));
        // Reaching FIRE depends on fireAnimationTrigger, which only OnStopTrigger sets. Releasing
        // without it takes the cancel path below instead.
        list.Add(new FSMTransitionMetadata("CHARGING", "FIRE", new FSMTransitionCriteria(fireAnimationTrigger.IsTriggered)));
        list.Add(new FSMTransitionMetadata("FIRE", "IDLE", new FSMTransitionCriteria(() => true), leaveTrigger: true));
        list.Add(new FSMTransitionMetadata("CHARGING", "CANCELCHARGING", new FSMTransitionCriteria(() => !IsAttackingTriggerActivated)));
        list.Add(new FSMTransitionMetadata("CANCELCHARGING", "IDLE", new FSMTransitionCriteria(() => true), leaveTrigger: true));
        return list;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // These must pair with the removals in OnDeactivate. Delegate.Remove drops an entry with
        // the same target and method, so a fresh delegate instance is enough to match it.
        onStartCharge = (Action<int>)Delegate.Combine(onStartCharge, new Action<int>(base.Owner.OnStartCharge));
        onStopCharge = (Action<int>)Delegate.Combine(onStopCharge, new Action<int>(base.Owner.OnStopCharge));
        onCompleteCharge = (Action<int>)Delegate.Combine(onCompleteCharge, new Action<int>(base.Owner.OnCompleteCharge));
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        onStartCharge = (Action<int>)Delegate.Remove(onStartCharge, new Action<int>(base.Owner.OnStartCharge));
        onStopCharge = (Action<int>)Delegate.Remove(onStopCharge, new Action<int>(base.Owner.OnStopCharge));
        onCompleteCharge = (Action<int>)Delegate.Remove(onCompleteCharge, new Action<int>(base.Owner.OnCompleteCharge));
    }

    /// <summary>
    /// Each time the charge timer fills below the top tier, the timer restarts and the tier rises
    /// by one. With three fire data entries, tiers go 0, then 1, then 2. At the top tier the timer
    /// is pinned full, so ChargingRatio stays at 1.
    /// </summary>
    protected override void OnTriggeredUpdate()
    {
        if (currentChargingTier < FireDataCount - 1 && TriggerAttackingTimer.Check())
        {
            TriggerAttackingTimer.SetTimer(0f);
            onCompleteCharge?.Invoke(currentChargingTier);
            currentChargingTier++;
            if (currentChargingTier == FireDataCount - 1)
            {
                TriggerAttackingTimer.Ratio = 1f;
            }
            else
            {
                onStopCharge?.Invoke(currentChargingTier - 1);
                onStartCharge?.Invoke(currentChargingTier);
            }
        }
    }

    protected override void OnStartTrigger()
    {
        base.OnStartTrigger();
        // Every press starts again from tier 0 and clears the fire animation flag left by an
        // earlier shot.
        currentChargingTier = 0;
        onStartCharge?.Invoke(currentChargingTier);
        TriggerAttackingTimer.SetTimer(0f);
        fireAnimationTrigger.SetValue(value: false);
    }

    protected override void OnStopTrigger()
    {
        base.OnStopTrigger();
        onStopCharge?.Invoke(currentChargingTier);
        onStopTriggerAttacking?.Invoke();
        // Fires only if the reached tier has fire data, and spawns the shot only when the avatar
        // can move. The animation flag is still set even when the shot is skipped.
        if ((bool)GetFireData(currentChargingTier))
        {
            if (base.Owner.UnitAvatar.CanMove)
            {
                Fire(currentChargingTier, base.Owner.shoulder.swingPoint.position, base.Owner.shoulder.swingPoint.eulerAngles);
                StopFire();
                if (base.Entity.wieldEntity.fireRecoilAnimation)
                {
                    base.Owner.Recoil();
                }
            }
            fireAnimationTrigger.SetValue(value: true);
        }
    }
}
