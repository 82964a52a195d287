using Mirror;
using UnityEngine;

/// <summary>
/// The unit's dodge dash. A dash runs where the unit's movement is computed (the owner's client
/// for a player): it spends one charge, moves the unit at dashSpeed toward the aimed position for
/// dashTime, and ignores pits meanwhile. The server gives dodge invincibility for the dash and
/// reports it through UnitAvatar's dash events. Spent charges come back one per cooldown. An
/// attack started shortly after a dash becomes a dash attack (DashAttackTriggerClientside).
/// </summary>
public class CharacterDash : NetworkBehaviour
{
    [Header("Dash")]
    public float dashSpeed = 12f;
    public float dashTime = 0.2f;
    private readonly Timer dashTimer = new Timer(0.2f);

    [Header("Charges")]
    public int defaultDashCount = 1;
    /// <summary>
    /// Charges spent and not yet recovered.
    /// </summary>
    public int currentDashCount;
    public Timer cooldownTimer = new Timer(0.8f);

    [Header("Dash Attack")]
    public float dashAttackWindow = 0.25f;

    public bool IsDashing { get; private set; }

    /// <summary>
    /// Seconds left in which an attack becomes a dash attack; zero when there is none.
    /// </summary>
    public float DashAttackTriggerClientside { get; private set; }

    private UnitAvatar avatar;
    private TopdownRigidbody topdownRigidbody;
    private Vector3 dashDirection;

    /// <summary>
    /// Base charges plus the unit's DASHCOUNT stat.
    /// </summary>
    public int MaxDashCount => defaultDashCount + (avatar ? avatar.GetCustomStatUnsafe(CustomStat.DASHCOUNT) : 0);

    public bool CanDash => !IsDashing && currentDashCount < MaxDashCount;

    private void Awake()
    {
        avatar = GetComponent<UnitAvatar>();
        topdownRigidbody = GetComponent<TopdownRigidbody>();
        if (avatar)
        {
            avatar.CurrentDashModule = this;
        }
        if (topdownRigidbody)
        {
            topdownRigidbody.currentDash = this;
        }
    }

    private void Update()
    {
        if (IsDashing && dashTimer.Update(Time.deltaTime))
        {
            StopDash(false);
        }

        if (DashAttackTriggerClientside > 0)
        {
            DashAttackTriggerClientside = Mathf.Max(0, DashAttackTriggerClientside - Time.deltaTime);
        }

        if (!IsDashing && currentDashCount > 0 && cooldownTimer.Update(Time.deltaTime))
        {
            currentDashCount--;
        }
    }

    /// <summary>
    /// Starts a dash toward the aimed position (straight ahead when it is the unit's own spot).
    /// Does nothing without a free charge or while dashing.
    /// </summary>
    public void StartDash(Vector3 aimedPosition)
    {
        if (!CanDash)
        {
            return;
        }

        Vector3 direction = aimedPosition - transform.position;
        direction.z = 0;
        if (direction.sqrMagnitude < 0.0001f)
        {
            direction = Vector3.right * (topdownRigidbody ? Mathf.Sign(topdownRigidbody.Direction) : 1f);
        }
        dashDirection = direction.normalized;

        IsDashing = true;
        currentDashCount++;
        dashTimer.time = dashTime;
        dashTimer.SetTimer(0);
        cooldownTimer.SetTimer(0);
        DashAttackTriggerClientside = dashTime + dashAttackWindow;
        if (topdownRigidbody)
        {
            topdownRigidbody.dashPitCollisionIgnore.SetValue(true);
        }

        if (isServer)
        {
            ServerBeginDash(dashDirection);
        }
        else
        {
            CmdBeginDash(dashDirection);
        }
    }

    /// <summary>
    /// Replaces the unit's move of this frame while dashing.
    /// </summary>
    public void DashMoveUpdate(ref Vector3 velocity)
    {
        velocity = dashDirection * dashSpeed * Time.deltaTime;
    }

    /// <summary>
    /// Ends the dash; byAttack also uses up the dash attack window.
    /// </summary>
    public void StopDash(bool byAttack)
    {
        if (byAttack)
        {
            DashAttackTriggerClientside = 0;
        }

        if (!IsDashing)
        {
            return;
        }

        IsDashing = false;
        if (topdownRigidbody)
        {
            topdownRigidbody.dashPitCollisionIgnore.SetValue(false);
        }

        if (isServer)
        {
            ServerEndDash();
        }
        else
        {
            CmdEndDash();
        }
    }

    [Command]
    private void CmdBeginDash(Vector3 direction)
    {
        ServerBeginDash(direction);
    }

    [Command]
    private void CmdEndDash()
    {
        ServerEndDash();
    }

    private bool dodgeInvincibleServerside;

    [Server]
    private void ServerBeginDash(Vector3 direction)
    {
        if (!dodgeInvincibleServerside)
        {
            dodgeInvincibleServerside = true;
            avatar.StartDodgeInvincible(EDodgeInvincibleType.Dodge);
        }
        avatar.ServerCallDashAction(direction, true);
    }

    [Server]
    private void ServerEndDash()
    {
        if (dodgeInvincibleServerside)
        {
            dodgeInvincibleServerside = false;
            avatar.StopDodgeInvincible(EDodgeInvincibleType.Dodge);
        }
        avatar.ServerCallDashEndAction();
    }
}
