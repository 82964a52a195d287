/*
 * Turns the sub-action into a timed guard. Holding input raises the animator's blocking flag,
 * BeginSubAction activates the guard and restarts a minimum-hold timer, and EndSubAction drops the
 * guard. A release that comes before the timer is done is buffered, and the server's Update
 * applies it once the timer finishes. Guard breaks are handled as a release.
 */
using FMODUnity;
using UnityEngine;

public class WeaponSkillSubAction_Block : WeaponSkillSubAction_MultipleAttack
{
    #region DataField

    /// <summary>
    /// A guard lasts at least 0.25 seconds before a release takes effect.
    /// </summary>
    [Header("Blocking")] protected Timer minBlockingTimer = new Timer(0.25f);
    protected bool stopBlockingBuffer;

    public StudioEventEmitter startGuardSoundEvent;

    #endregion

    [Mirror.ServerCallback]
    private void Update()
    {
        if (!Mirror.NetworkServer.active)
            return;
        
        if (!Weapon || !Weapon.Avatar)
            return;
        
        // Because of short-circuiting, the timer only advances while the guard is up, and the
        // buffered stop fires only once the timer reports done.
        if (Weapon.Avatar.isGuardEnabled && minBlockingTimer.Update(Time.deltaTime) && stopBlockingBuffer)
        {
            TrulyStopAttack();
            stopBlockingBuffer = false;
        }

    }

    #region Methods

    public override bool CanSubAction(WeaponBasic weapon)
    {
        base.CanSubAction(weapon);
        return false;
    }

    protected override void ConnectWeapon()
    {
        // Removed again in DisconnectWeapon, so each connect must be paired with a disconnect.
        Weapon.Avatar.OnGuardBroken += OnGuardBroken;
    }

    protected override void DisconnectWeapon()
    {
        base.DisconnectWeapon();
        Weapon.Avatar.OnGuardBroken -= OnGuardBroken;
    }

    protected void TrulyStopAttack()
    {
        Weapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsBlockingHash, false);
    }

    private void OnGuardBroken()
    {
        StopSubActionInput();
    }

    private void EndBlocking()
    {
        Weapon.Avatar.InactivateGuard();
    }
    #endregion

    #region Virtual Method
    public override void StartSubActionInput()
    {
        if (isSubActionEnd) return;
        Weapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsBlockingHash, true);

        // If no guard is up yet, a stale buffered release and old timer progress are cleared so
        // they cannot end the new block.
        if (!Weapon.Avatar.isGuardEnabled)
        {
            stopBlockingBuffer = false;
            minBlockingTimer.SetTimer(0);
        }
    }

    /// <summary>
    /// With the guard up and the minimum time met, blocking stops at once. With the guard up but
    /// too soon, the stop is buffered for Update. With no guard, the flag is simply cleared.
    /// </summary>
    public override void StopSubActionInput()
    {
        if (Weapon.Avatar.isGuardEnabled)
        {
            if (minBlockingTimer.Check())
            {
                TrulyStopAttack();
            }
            else
            {
                stopBlockingBuffer = true;
            }
        }
        else
        {
            Weapon.Owner.animator.SetBool(AnimHashContainer.Instance.IsBlockingHash, false);
        }
    }

    public override void BeginSubAction()
    {
        if (isSubActionEnd) return;
        base.BeginSubAction();

        Weapon.Avatar.ActivateGuard(190f, true, 0f);
        minBlockingTimer.SetTimer(0f);

        if(startGuardSoundEvent)
            startGuardSoundEvent.Play();
    }

    public override void EndSubAction()
    {
        base.EndSubAction();
        EndBlocking();
    }
    #endregion
}
