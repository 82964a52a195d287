/*
 * Server-side katana input control. Button callbacks on the server set flags and animation
 * triggers. LateUpdate keeps re-triggering the attack while the button is held, and turns a
 * pending smash request into a parry trigger once no swing is active. The smash window is opened
 * and closed by the "BeginSmashReady" and "EndSmashReady" server messages. The MP cost, lowered by
 * a custom stat, is checked when a smash is requested and when it is consumed, then charged when
 * the special attack animation starts.
 */
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class WeaponSimple_Katana_New : WeaponSimple
{
    private void LateUpdate()
    {
        if (isServer)
        {
            // A held attack only re-fires when no swing is running (-1) and the input buffer is
            // not "DASHATTACK". Because of the else-if, a pending smash request waits while a held
            // attack is being re-triggered.
            if (isAttackButtonDown && Networkowner.currentWeaponSwing == -1 &&
                !Networkowner.allowedInputBufferName.Equals("DASHATTACK", System.StringComparison.OrdinalIgnoreCase))
            {
                if (Networkowner.unitAvatar.CanMove && Networkowner.unitAvatar.blockMoveByInput <= 0)
                {
                    // The aim offset from the owner's position in 2D gives the new attack
                    // direction.
                    Networkowner.NetworkattackDirection = (Vector2)Networkowner.aimedPositionClientside - (Vector2)Networkowner.transform.position;
                    Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                    Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, false);
                }
            }
            else if (smashAttackRequest && Networkowner.currentWeaponSwing == -1)
            {
                // MP is checked again when the request is consumed. The request is cleared whether
                // or not the parry trigger fires, so a failed check does not repeat every frame.
                if (CheckSpecialAttackAvailable())
                {
                    Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.ParryHash);
                }

                smashAttackRequest = false;
            }
        }
    }

    [Header("Special Attack")]
    public int specialAttackCost = 10;

    public int SpecialAttackCost
    {
        get
        {
            // The stat is a percentage. With a cost of 10 and a reduction of 25, this gives 10 -
            // 2.5 = 7.5. With a reduction of 150, it gives -5, which is clamped to 0.
            float calcCost = specialAttackCost - specialAttackCost * (Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);
            if (calcCost < 0)
            {
                calcCost = 0;
            }
            // The cast truncates, so 7.5 is charged as 7.
            return (int)calcCost;
        }
    }
    [Header("Smash Ready")] 
    bool smashReadyStateEnabled;
    bool smashAttackRequest;

    // state control =============================================================================
    bool isAttackButtonDown;

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        isAttackButtonDown = false;
    }

    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        isAttackButtonDown = true;
        
        // 공격하면 무조건 가드 슬래시를 풀어버리도록?
        // 그러기로 결정..
        Networkowner.animator.SetBool(AnimHashContainer.Instance.GuardHash, false);

        // A dash attack needs dashAttack > 0, isDashAttackAvailable >= 1, and either no active
        // swing or an "ATTACK" input buffer. Otherwise a normal attack is tried under the same
        // idle or buffer condition.
        if (dashAttack > 0 && (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase)) &&
            isDashAttackAvailable >= 1)
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
        }
        else
        {
            if (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase))
            {
                Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
            }
        }
    }

    public override void AttackButtonUp()
    {
        base.AttackButtonUp();
        isAttackButtonDown = false;
    }

    public override void SubAttackButtonDown()
    {
        base.SubAttackButtonDown();
        
        // 휘둘러지고 있는 중에도 받아줌 
        if (Networkowner.currentWeaponSwing != -1 || smashReadyStateEnabled)
        {
            if (CheckSpecialAttackAvailable())
            {
                // Clears the queued normal attack trigger so it does not play in place of the
                // smash.
                Networkowner.ResetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                Debug.Log("Smash Attack Request");
                smashAttackRequest = true;
            }


        }
    }
    

    /// <summary>
    /// When MP is short, "Low MP!" is spawned directly if there is no client connection, or sent to
    /// the owning client through TargetMpWarning. Either way the method returns false.
    /// </summary>
    bool CheckSpecialAttackAvailable()
    {
        if (Networkowner.unitAvatar.MP < SpecialAttackCost)
        {
            if (connectionToClient == null)
            {
                UIManager.Pool.Spawn<UI_DamageParticle>(
                    Networkowner.transform.position + (Vector3)Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
            }
            else
            {
                TargetMpWarning(connectionToClient);
            }
            return false;
        }
        return true;

    }

    [TargetRpc]
    void TargetMpWarning(NetworkConnectionToClient conn)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(
            Networkowner.transform.position + (Vector3)Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
    }
    
    public override void SubAttackButtonUp()
    {
        base.SubAttackButtonUp();
    }

    public override void ReloadButtonDown()
    {
        base.ReloadButtonDown();
        
        // Guard is toggled. Turning it on faces along localScale.x, and turning it off aims at the
        // cursor.
        bool isOn = Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash);

        if (isOn == false)
        {
            Networkowner.NetworkattackDirection = new Vector3(Networkowner.transform.localScale.x, 0, 0);
        }
        else
        {
            Networkowner.NetworkattackDirection = (Vector2)Networkowner.aimedPositionClientside - (Vector2)Networkowner.transform.position;
        }
        Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, !isOn);
        
    }
    
    public override void StartSpecialAttackAnimation(int idx)
    {
        base.StartSpecialAttackAnimation(idx);

        if (isServer)
        {
            // MP is spent only on the server, when the animation starts, not when the request is
            // made.
            Networkowner.unitAvatar.UseMp(SpecialAttackCost);
        }
    }

    protected override void OnServerReceivedMessage(string message)
    {
        base.OnServerReceivedMessage(message);

        if (message == "BeginSmashReady")
        {
            smashReadyStateEnabled = true;
        }
        else if (message == "EndSmashReady")
        {
            smashReadyStateEnabled = false;
            // Closing the window also drops any smash request still waiting in LateUpdate.
            smashAttackRequest = false;
        }
    }
}
