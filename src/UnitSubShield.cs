/*
 * Adds a directional guard to a UnitAvatar by hooking its OnCalculateDamage event. Attach moves
 * the subscription from any previous owner to the new one, and OnDestroy removes it. Each frame,
 * Update recomputes the direction facing away from the owner, refills guard power and handles
 * recovery after a break. OnCalculateDamage blocks hits that arrive inside the guard arc and
 * charges their cost to guard power. The guard breaks at zero power and comes back after
 * restoreGuardTimer runs out.
 */
using System;
using UnityEngine;

/// <summary>
///     실드 종류엔 이것만 있는게 아니고, 다른 데도 있으니 종류라는 점 참고.
/// </summary>
public class UnitSubShield : MonoBehaviour
{
    [Header("Guard")]
    public float defenseRangeAngle;
    


    [HideInInspector]
    public float defenseRangeAngleMultiplier;

    /// <summary>
    /// The multiplier is a fraction added on top of the base arc, so a 90 base with a 0.5
    /// multiplier gives 135.
    /// </summary>
    public float CurrentDefenseRangeAngle => defenseRangeAngle + (defenseRangeAngle * defenseRangeAngleMultiplier);
    public float CurrentGuardPower { get => currentGuardPower; private set => currentGuardPower = value; }
    
    public float maxGuardPower = 150f;
    
    private float currentGuardPower = 300f;
    
    public float guardRestoreSpeed_Idle = 40f;
    public Timer guardRestoreStopTimer = new(0.5f);

    private bool isGuardRestoreDelay = false;
    public bool IsGuardRestoreDelay => isGuardRestoreDelay;
    public Timer restoreGuardTimer = new(3f);

    public FMODUnity.StudioEventEmitter guardSoundEvent;

    [Header("Guard Fx")]
    public GameObject[] randomGuardFxPrefab = new GameObject[] { };
    [Header("Guard Break Fx")]
    public GameObject guardBreakFxPrefab;
    public FMODUnity.StudioEventEmitter guardBreakSoundEvent;
    [Header("Restore Guard Fx")]
    public GameObject restoreGuardFxPrefab;
    public FMODUnity.StudioEventEmitter restoreGuardSoundEvent;

    public LocalizedString guardBreakText = new("UI_ShieldBreak");

    /// <summary>
    /// Power is kept between 0 and maxGuardPower, so the ratio runs from 0 to 1; for example, 75 of
    /// 150 gives 0.5.
    /// </summary>
    public float GuardDurabilityRatio => currentGuardPower / maxGuardPower;

    public bool IsGuardBreaking { get; private set; } = false;

    
    
    public Transform shieldBody;


    [HideInInspector]
    public UnitAvatar owner;
    
    private SpriteRenderer shieldSpriteRenderer;

    public event Action<DamageInstance, UnitSubShield> OnGuardSucceeded;
    public Vector2 OwnerDirection { get; private set; }
    public Vector2 DefenseDirection { get; private set; }

    



    /// <summary>
    /// A null avatar leaves the current owner and its subscription unchanged.
    /// </summary>
    public void Attach(UnitAvatar avatar)
    {
        if (avatar == null)
        {
            return;
        }

        // Unsubscribing from the previous owner first means only one avatar's damage calls reach
        // this shield.
        if (owner != null)
        {
            owner.OnCalculateDamage -= OnCalculateDamage;
            owner.RemoveSubShield(this);
        }
            
        owner = avatar;
        owner.AddSubShield(this);
        if (restoreGuardFxPrefab != null)
        {
            var f = SpriteFx.Pool.Spawn(restoreGuardFxPrefab, transform.position);
            if (shieldBody != null)
            {
                f.SetBodyYPos(shieldBody.localPosition.y);
            }
        }
        
        owner.OnCalculateDamage += OnCalculateDamage;
    }

    private void Awake()
    {
        if (shieldBody == null)
        {
            return;
        }

        // This renderer is hidden while the guard is broken and shown again when it recovers.
        shieldSpriteRenderer = shieldBody.GetComponent<SpriteRenderer>();
    }

    private void OnDestroy()
    {
        
        if (owner != null)
        {
            owner.OnCalculateDamage -= OnCalculateDamage;
            owner.RemoveSubShield(this);
        }
    }


    private void Update()
    {
        if (owner == null)
        {
            return;
        }
        
        if (shieldBody)
        {
            // Keeps the shield body at the owner's height, and the effects spawned later copy this
            // y.
            shieldBody.localPosition = new Vector3(0f, owner.TopdownActor.YPos, 0f);
        }
        
        OwnerDirection = (Vector2)owner.transform.position - (Vector2)transform.position;
        // OwnerDirection points from the shield to the owner, so DefenseDirection points outward
        // from the owner through the shield.
        DefenseDirection = -OwnerDirection.normalized;

        // The short pause after each block ends here, once guardRestoreStopTimer reports that it
        // is done.
        if (isGuardRestoreDelay && guardRestoreStopTimer.Update(Time.deltaTime))
        {
            isGuardRestoreDelay = false;
        }
        
        // Power refills only while the guard stands and no pause is active; at 40 per second,
        // refilling from 0 to 150 takes 3.75 seconds. A broken guard instead waits for
        // restoreGuardTimer.
        if (!IsGuardBreaking && !isGuardRestoreDelay)
        {
            currentGuardPower += Time.deltaTime * guardRestoreSpeed_Idle;
        }
        else if (IsGuardBreaking && restoreGuardTimer.Update(Time.deltaTime))
        {
            if (shieldSpriteRenderer != null)
            {
                shieldSpriteRenderer.enabled = true;
            }
                
            IsGuardBreaking = false;
            if (restoreGuardFxPrefab != null)
            {
                var f = SpriteFx.Pool.Spawn(restoreGuardFxPrefab, transform.position);
                if (shieldBody != null)
                {
                    f.SetBodyYPos(shieldBody.localPosition.y);
                }
            }

            if (restoreGuardSoundEvent != null)
            {
                restoreGuardSoundEvent.Play();
            }
        }
        
        // Clamping after the refill keeps power at or below maxGuardPower. It also lowers the
        // starting 300 to 150 on the first Update that has an owner.
        if (currentGuardPower > maxGuardPower)
        {
            currentGuardPower = maxGuardPower;
        }
    }

    private void OnCalculateDamage(DamageInstance damage)
    {
        // A hit that already failed, for example one blocked by another shield earlier in the
        // event, is skipped so it is not paid for twice.
        if (damage.failed != EDamageFailType.None)
        {
            return;
        }

        // A broken guard, or one with no power left (for example after UseGuardPower drained it),
        // blocks nothing until it recovers or refills.
        if (IsGuardBreaking == false && CurrentGuardPower > 0f)
        {
            var dot = Vector2.Dot(DefenseDirection, damage.direction.normalized);
            // dot2 is the same dot product taken for a direction at the edge of the arc, half the
            // range away from -DefenseDirection. So dot < dot2 holds when the hit travels closer
            // to -DefenseDirection than the arc edge does, which means it comes from outside
            // toward the shield.
            var dot2 = Vector2.Dot(DefenseDirection, BratavexUtility.GetVector2FromAngle(BratavexUtility.GetAngleFromVector(-DefenseDirection) + (CurrentDefenseRangeAngle * 0.5f)));

            // This runs for every hit checked while the guard stands, blocked or not; hits that
            // land while the guard is broken never reach it.
            restoreGuardTimer.SetTimer();

            if (dot < dot2)
            {
                
                // The cost scales damage by staggeringLevel as a percentage, with a minimum of 50.
                // Damage 200 at stagger 50 costs 100, and damage 40 at stagger 100 costs 50, so
                // three minimum-cost blocks empty a full guard of 150.
                var value = damage.damage * (damage.staggeringLevel / 100f);
                if (value <= 50f)
                {
                    value = 50f;
                }

                // Marking the hit as Block makes later handlers that use the same check ignore it.
                damage.failed = EDamageFailType.Block;
                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.125f, 0f));
                OnGuardSucceeded?.Invoke(damage, this);

                if (randomGuardFxPrefab.Length > 0)
                {
                    var f = SpriteFx.Pool.Spawn(randomGuardFxPrefab.GetRandom(), transform.position);
                    f.SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(damage.direction)));
                    if (shieldBody != null)
                    {
                        f.SetBodyYPos(shieldBody.localPosition.y);
                    }
                }

                if (guardSoundEvent)
                {
                    guardSoundEvent.Play();
                }

                UseGuardPower(value);
                // A break happens only here, during a block; UseGuardPower on its own never sets
                // IsGuardBreaking.
                if (currentGuardPower <= 0f)
                {
                    if (guardBreakFxPrefab != null)
                    {
                        var f = SpriteFx.Pool.Spawn(guardBreakFxPrefab, transform.position);
                        if (shieldBody != null)
                        {
                            f.SetBodyYPos(shieldBody.localPosition.y);
                        }
                    }

                    if (guardBreakSoundEvent)
                    {
                        guardBreakSoundEvent.Play();
                    }

                    IsGuardBreaking = true;
                    if (shieldSpriteRenderer != null)
                    {
                        shieldSpriteRenderer.enabled = false;
                    }
                }
                
                
                // Every block, including the one that breaks the guard, pauses refilling for 0.5
                // seconds.
                guardRestoreStopTimer.SetTimer();
                guardRestoreStopTimer.time = 0.5f;
                isGuardRestoreDelay = true;
            }
        }
    }

    /// <summary>
    /// Public drain that clamps power at 0.
    /// </summary>
    public void UseGuardPower(float cost)
    {
        currentGuardPower -= cost;
        if (currentGuardPower <= 0f)
        {
            currentGuardPower = 0f;
        }
    }
}
