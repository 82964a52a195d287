/*
 * Tracks a rage gauge that fills with each hit, drains when hits stop, and at full turns on rage
 * mode with a visual effect, a sound and an animator flag. Update drains the gauge in both states
 * and runs the whirlwind loop, OnAttack fills it, and StartRageMode and EndRageMode switch the
 * mode on and off. In rage mode, a normal attack that starts while not already attacking begins a
 * whirlwind, and EndAttackAnimation ends it. The whirlwind start and end change the owner's
 * movement state and must stay paired.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class NewWeapon_Axe : NewWeapon
{
    /// <summary>
    /// True between StartRageMode and EndRageMode; Update, OnAttack and UseRageValue all branch on
    /// it.
    /// </summary>
    private bool isRageMode;

    /// <summary>
    /// Gauge value, normally 0 to 1, where 1 starts rage; UseRageValue can push it below zero.
    /// </summary>
    private float rageModeValue;

    /// <summary>
    /// Shield hits left before rage ends; onChangedShield counts it down and EndRageMode zeroes it.
    /// </summary>
    private int curRageModeShield;

    /// <summary>
    /// Time without a hit before the gauge starts to drain outside rage; OnAttack resets it on each
    /// hit.
    /// </summary>
    [Header("Axe")]
    [SerializeField]
    private Timer rageValueCoolDownDelayTimer = new Timer(2.5f);

    /// <summary>
    /// Time without a hit before the gauge drains during rage; OnAttack resets it on each hit.
    /// </summary>
    private Timer rageModeCoolDownDelayTimer = new Timer(0.5f);

    [SerializeField]
    private Timer rageModeRecoveringTimer = new Timer(3f);

    [SerializeField]
    private Timer rageModeTimer = new Timer(6f);

    [SerializeField]
    private int rageModeStackCount = 6;

    [Header("Shield")]
    [SerializeField]
    private int rageModeShield = 2;

    [SerializeField]
    private float whirlwindMoveSpeed = 0.7f;

    [Header("WhirlWind")]
    [SerializeField]
    private NewWeaponFireData whirlWindFireData;

    [SerializeField]
    private Timer whirlWindEndTimer = new Timer(1f, autoReset: false, forceInit: false);

    [SerializeField]
    private Timer whirlWindAttackIntervalTimer = new Timer(0.3f);

    [SerializeField]
    private Timer whirlWindDefaultTimer = new Timer(1f, autoReset: false, forceInit: false);

    [SerializeField]
    private Timer whirlWindTimer = new Timer(5f, autoReset: false, forceInit: false);

    private bool isWhirlWind;

    private bool isWhirlWindLoop;

    private float whirlWindAngle = 90f;

    [Header("FX")]
    [SerializeField]
    private GameObject rageFxPrefab;

    private SpriteFx rageFx;

    [SerializeField]
    private StudioEventEmitter rageSoundEvent;

    public float RageValue => rageModeValue;

    /// <summary>
    /// Gauge added per hit: with the default 6 stacks, about 0.167, so six hits fill the gauge.
    /// </summary>
    public float rageOneStackValue => 1f / (float)rageModeStackCount;

    private void Update()
    {
        // Outside rage the gauge drains at 1 per second once the delay timer passes. A negative
        // gauge instead waits for the recovering timer and then snaps back to zero.
        if (!isRageMode)
        {
            if (rageModeValue > 0f)
            {
                // Keeps the recovering timer at zero while the gauge is positive, so it only runs
                // while the gauge is at or below zero.
                rageModeRecoveringTimer.Ratio = 0f;
                rageValueCoolDownDelayTimer.AddTimer(Time.deltaTime);
                if (rageValueCoolDownDelayTimer.Check())
                {
                    rageModeValue -= Time.deltaTime;
                    rageModeValue = Mathf.Clamp(rageModeValue, 0f, 1f);
                }
            }
            else if (rageModeRecoveringTimer.Update(Time.deltaTime))
            {
                rageModeValue = 0f;
            }
        }
        else
        {
            rageModeCoolDownDelayTimer.AddTimer(Time.deltaTime);
            if (rageModeCoolDownDelayTimer.Check())
            {
                // Drains a full gauge over rageModeTimer.time seconds: with 6 s, that is 1/6 per
                // second, counted from 0.5 s after the last hit.
                rageModeValue -= 1f / rageModeTimer.time * Time.deltaTime;
                if (rageModeValue <= 0f)
                {
                    EndRageMode();
                }
            }
        }
        // The whirlwind ends when whirlWindEndTimer fills, but that timer only advances after the
        // 1 s default timer. Attack ticks keep firing at each interval for as long as the loop
        // runs.
        if (IsAttacking && isWhirlWind && isWhirlWindLoop)
        {
            if (whirlWindDefaultTimer.Update(Time.deltaTime))
            {
                whirlWindTimer.Update(Time.deltaTime);
                if (whirlWindEndTimer.Update(Time.deltaTime))
                {
                    isWhirlWindLoop = false;
                    base.Owner.animator.SetBool(AnimHashContainer.Instance.Weapon_Axe_WhirlWind, value: false);
                }
            }
            if (whirlWindAttackIntervalTimer.Update(Time.deltaTime))
            {
                CreateWhirlWindAttack();
            }
        }
    }

    /// <summary>
    /// Ends any whirlwind. The input and speed changes here undo those made when the whirlwind
    /// started, so each start must be matched by exactly one call here.
    /// </summary>
    public override void EndAttackAnimation()
    {
        base.EndAttackAnimation();
        if (isRageMode)
        {
            base.Owner.animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
        }
        if (isWhirlWind)
        {
            isWhirlWind = false;
            isWhirlWindLoop = false;
            base.Owner.animator.SetBool(AnimHashContainer.Instance.Weapon_Axe_WhirlWind, value: false);
            base.Owner.UnitAvatar.forceMoveByInput.SetValue(value: false);
            base.Owner.UnitAvatar.blockMoveByInput++;
            base.Owner.UnitAvatar.NetworkmoveSpeedMultiplier += whirlwindMoveSpeed;
        }
    }

    protected override void OnActivate()
    {
    }

    protected override void OnDeactivate()
    {
        if (isRageMode)
        {
            EndRageMode();
        }
    }

    /// <summary>
    /// A normal attack that starts in rage while not already attacking starts the whirlwind. It
    /// resets all four whirlwind timers and locks the aim to the body's facing.
    /// </summary>
    protected override void OnNormalAttack()
    {
        base.OnNormalAttack();
        if (isRageMode && !IsAttacking)
        {
            isWhirlWind = true;
            isWhirlWindLoop = true;
            whirlWindAngle = 90f;
            whirlWindTimer.Ratio = 0f;
            whirlWindEndTimer.Ratio = 0f;
            whirlWindDefaultTimer.Ratio = 0f;
            whirlWindAttackIntervalTimer.Ratio = 0f;
            base.Owner.animator.SetBool(AnimHashContainer.Instance.Weapon_Axe_WhirlWind, value: true);
            base.Owner.UnitAvatar.ForceAimToPosition(base.transform.position + Vector3.right * base.Owner.UnitAvatar.TopdownRigidbody.Direction);
            base.Owner.UnitAvatar.forceMoveByInput.SetValue(value: true);
            base.Owner.UnitAvatar.blockMoveByInput--;
            base.Owner.UnitAvatar.NetworkmoveSpeedMultiplier -= whirlwindMoveSpeed;
            Owner.UnitAvatar.steeringSpeed = 0.001f;
        }
    }

    /// <summary>
    /// While spinning, each further attack input pushes the end timer back instead of attacking.
    /// The push shrinks as the whirlwind ages: at whirlWindTimer ratio 0.5 it removes 0.3 of the
    /// ratio.
    /// </summary>
    public override void StartAttack()
    {
        if (isWhirlWind)
        {
            whirlWindEndTimer.Ratio -= Mathf.Lerp(0.5f, 0.1f, whirlWindTimer.Ratio);
        }
        else
        {
            base.StartAttack();
        }
    }

    protected override void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        // Outside rage each hit adds one stack and restarts the drain delay. During rage a hit
        // only restarts the rage drain delay.
        if (!isRageMode)
        {
            rageModeValue += rageOneStackValue;
            if (rageModeValue >= 1f)
            {
                rageModeValue = 1f;
                StartRageMode();
            }
            else
            {
                rageValueCoolDownDelayTimer.Ratio = 0f;
            }
        }
        else
        {
            rageModeCoolDownDelayTimer.Ratio = 0f;
        }
    }

    private void onChangedShield(EShieldResult reseult)
    {
        if (isRageMode && reseult == EShieldResult.Damaged)
        {
            curRageModeShield--;
            if (curRageModeShield <= 0)
            {
                EndRageMode();
            }
        }
    }

    private void StartRageMode()
    {
        isRageMode = true;
        // Sets the shield count from the configured value minus whatever count is left.
        curRageModeShield = rageModeShield - curRageModeShield;
        // Despawns any earlier rage effect before spawning a new one, so only one stays attached
        // to the avatar.
        if (rageFx != null)
        {
            rageFx.Despawn();
        }
        if (rageSoundEvent != null)
        {
            rageSoundEvent.Play();
        }
        rageFx = SpriteFx.Pool.Spawn(rageFxPrefab, base.Owner.UnitAvatar.transform.position + new Vector3(0f, -0.0001f));
        rageFx.SetParent(base.Owner.UnitAvatar.transform);
        rageFx.SetBodyYPos(base.Owner.UnitAvatar.TopdownActor.CenterYPos);
        rageModeCoolDownDelayTimer.Ratio = 0f;
        base.Owner.animator.SetBool(AnimHashContainer.Instance.Weapon_Axe_RageMode, value: true);
    }

    private void EndRageMode()
    {
        isRageMode = false;
        // Fills the end timer so a running whirlwind loop can stop as soon as Update next advances
        // that timer.
        whirlWindEndTimer.Ratio = 1f;
        rageModeValue = 0f;
        curRageModeShield = 0;
        if (rageFx != null)
        {
            rageFx.Despawn();
            rageFx = null;
        }
        base.Owner.animator.SetBool(AnimHashContainer.Instance.Weapon_Axe_RageMode, value: false);
    }

    private void CreateWhirlWindAttack()
    {
        float num = RequestDamage();
        float num2 = 0f;
        // The damage bonus is a percentage clamped at -100, so the bonus can at most cancel the
        // base damage.
        float num3 = base.Owner.UnitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus);
        if (num3 < -100f)
        {
            num3 = -100f;
        }
        num2 = num * num3 / 100f;
        _ = base.Owner.UnitAvatar.TopdownRigidbody.Direction;
        _ = base.Owner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 0.1f;
        // Each tick turns the sweep angle by a further quarter turn; OnNormalAttack resets it to
        // 90.
        whirlWindAngle += 90f;
    }

    /// <summary>
    /// Spends part of the gauge. Using it all ends rage, or outside rage leaves it at minus two
    /// stacks, about -0.333 with 6 stacks. Two hits are then needed to reach zero, or the
    /// recovering timer resets it.
    /// </summary>
    public void UseRageValue(float ratio)
    {
        float num = rageModeValue - ratio;
        if (num <= 0f)
        {
            if (isRageMode)
            {
                EndRageMode();
            }
            else
            {
                rageModeValue = (0f - rageOneStackValue) * 2f;
            }
        }
        else
        {
            rageModeValue = num;
        }
    }
}
