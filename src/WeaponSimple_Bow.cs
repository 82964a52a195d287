using UnityEngine;
using Mirror;

public class WeaponSimple_Bow : WeaponSimple
{
    public Timer pullingTriggerTimer = new Timer(0.8f);
    /// <summary>
    /// Phase flag read by Update on the server: 1 while charging (aim follows the cursor and the
    /// timer accumulates), 2 for one release frame, then back to 0.
    /// </summary>
    public int isPullingTriggerPhase = 0;
    public Sprite[] pullTriggerSprite = new Sprite[] { };

    public SpriteRenderer stringRenderer;

    [SyncVar]
    public float pullTriggerRatio;

    void Update()
    {
        if (isServer)
        {
            if (isPullingTriggerPhase == 1)
            {
                owner.attackDirection = owner.aimedPositionClientside - owner.transform.position;
                pullingTriggerTimer.AddTimer(Time.deltaTime);
            }
            else if (isPullingTriggerPhase == 2)
            {
                // The swing fires only if the timer's Update reports true on the release frame;
                // the phase returns to 0 either way, so release is checked once.
                if (pullingTriggerTimer.Update(Time.deltaTime))
                {
                    owner.CreateBasicAttackSwing(0);
                }
                isPullingTriggerPhase = 0;
            }
            pullTriggerRatio = pullingTriggerTimer.Ratio;
        }
        if (isClient)
        {
            if (mainWeaponBody.weaponSpriteRenderer)
            {
                // Maps the charge ratio to a sprite index, e.g. ratio 0.5 with five sprites gives
                // RoundToInt(0.5 * 4) = 2.
                int sp = Mathf.RoundToInt(pullTriggerRatio * (pullTriggerSprite.Length - 1));
                mainWeaponBody.weaponSpriteRenderer.sprite = pullTriggerSprite[sp];
                stringRenderer.sprite = pullTriggerSprite[sp];
            }
        }
    }

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        // The charge is reset before entering the release phase, unlike AttackButtonUp, which
        // keeps it.
        isPullingTriggerPhase = 2;
        pullingTriggerTimer.SetTimer(0f);//this means reset
    }
    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        // Each press starts charging from a reset timer.
        isPullingTriggerPhase = 1;
        pullingTriggerTimer.SetTimer(0f);//this means reset
    }
    public override void AttackButtonUp()
    {
        base.AttackButtonUp();
        isPullingTriggerPhase = 2;
    }
}
