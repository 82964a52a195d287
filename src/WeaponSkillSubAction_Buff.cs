/*
 * Runs a hold-to-charge action tied to a great sword's rage. Starting input sets the animator's
 * charging flag and starts a 0.33 second charge timer that Update advances. When the timer fills,
 * the completion sound and effects play, a looping effect follows the owner, and while full the
 * sword gains rage each frame. Releasing only marks the charge as ending; Update calls EndCharging
 * once the stop timer has run, which either triggers the charged attack or plays the fail sound.
 * BeginSubAction applies the buff, spending rage first. The rage steps are skipped when the weapon
 * is not a great sword.
 */
using FMODUnity;
using UnityEngine;

public class WeaponSkillSubAction_Buff : WeaponSkillSubAction
{
    #region DataField

    [Header("Charging")] 
    public GameObject chargingLoopFxPrefab;
    public GameObject chargeCompleteFxPrefab;
    private SpriteFx  chargingFx;
    private bool      isCharging = false;
    private bool      isChargingEnd = false;
    /// <summary>
    /// Time to a full charge; StartSubActionInput resets it through Ratio.
    /// </summary>
    private Timer chargingTimer = new Timer(0.33f);
    /// <summary>
    /// Advanced every frame, charging or not, and not reset in this class.
    /// </summary>
    private Timer stopChargingTimer = new Timer(0.25f);

    private static string ChargingAnimationHashString = "IsCharging";

    /// <summary>
    /// Static and shared by all instances; -1 marks the hash as not yet computed, so the first
    /// Awake fills it in.
    /// </summary>
    private static int ChargingAnimationHash = -1;
    
    [Header("Buff")]
    public CharacterBuff buffPrefab;
        
    [Header("UI")]
    public bool           useNeedRageValueUI = true;
    public LocalizedString needRageValueText = new LocalizedString("UI_NeedRageGuage");
    
    [Header("Sound")]
    public StudioEventEmitter buffGetSoundEvent; 
    public StudioEventEmitter startChargeSoundEvent;
    public StudioEventEmitter chargeCompleteSoundEvent;
    public StudioEventEmitter chargeFailSoundEvent;
    
    #endregion

    #region Variables

    protected Weapon_GreatSword greatSword;
    
    #endregion

    protected void Awake()
    {
        if (ChargingAnimationHash == -1)
        {
            ChargingAnimationHash = Animator.StringToHash(ChargingAnimationHashString);
        }
    }

    private void Update()
    {
        stopChargingTimer.AddTimer(Time.deltaTime);
        if (isCharging)
        {
            if (!isChargingEnd)
            {
                // The completion block runs once per charge. It fires on the frame the timer first
                // reports done, and after that this outer check is false.
                if (!chargingTimer.Check())
                {
                    chargingTimer.AddTimer(Time.deltaTime);
                    if (chargingTimer.Check())
                    {
                        if (chargeCompleteSoundEvent)
                        {
                            chargeCompleteSoundEvent.Play();
                        }

                        SpriteFx fx = SpriteFx.Pool.Spawn(chargeCompleteFxPrefab,
                                                          Weapon.Owner.transform.position + new Vector3(0f, -0.0001f),
                                                          null);
                        fx.SetParent(Weapon.Owner.transform);
                        fx.SetBodyYPos(Weapon.Avatar.TopdownActor.CenterYPos);
                            
                        chargingFx = SpriteFx.Pool.Spawn(chargingLoopFxPrefab,
                                                         Weapon.Owner.transform.position + new Vector3(0f, -0.0001f),
                                                         null);
                        chargingFx.SetParent(Weapon.Owner.transform);
                        chargingFx.SetBodyYPos(Weapon.Avatar.TopdownActor.CenterYPos);
                    }
                }

                if (greatSword && chargingTimer.Check())
                {
                    // Rage grows at 9 per second once the charge is full, about 0.15 on a 60 fps
                    // frame.
                    greatSword.AddRageValue(3f * 3f * Time.deltaTime);
                }
            }
            else
            {
                if (stopChargingTimer.Check())
                {
                    EndCharging();
                }
            }
        }
    }
    
    #region Implementations

    public override void StartSubActionInput()
    {
        base.StartSubActionInput();
        
        // A repeated start while charging is ignored, so the charge is not restarted.
        if(isCharging) return;

        chargingTimer.Ratio = 0f;
        isCharging = true;
        isChargingEnd = false;
        Weapon.Owner.animator.SetBool(ChargingAnimationHash, true);

        if (startChargeSoundEvent)
        {
            startChargeSoundEvent.Play();
        }
    }

    public override void StopSubActionInput()
    {
        base.StopSubActionInput();
        
        if (isCharging)
        {
            // isChargingEnd is cleared again when the next charge starts.
            isChargingEnd = true;
        }
    }

    protected override void ConnectWeapon()
    {
        // The cast yields null for any other weapon type, which turns off the rage steps.
        greatSword = Weapon as Weapon_GreatSword;
    }

    protected override void DisconnectWeapon()
    {
        greatSword = null;
    }

    public override void BeginSubAction()
    {
        base.BeginSubAction();
            
        ApplyBuff();
    }

    public override void EndSubAction()
    {
        base.EndSubAction();
            
        // Also removes the looping charge effect here if it is still out when the sub-action ends.
        if (chargingFx)
        {
            chargingFx.Despawn();
            chargingFx = null;
        }
    }
    
    private void EndCharging()
    {
        isCharging = false;
        if (chargingFx)
        {
            chargingFx.Despawn();
            chargingFx = null;
        }


        // Only a completed charge leads to the charged attack or the fail sound; an early release
        // just clears the flag.
        if (chargingTimer.Check())
        {
            if (greatSword && greatSword.CanRageAttack)
            {
                Weapon.Owner.animator.SetTrigger(AnimHashContainer.Instance.ChargeFireHash);
            }
            else
            {
                if(chargeFailSoundEvent)
                    chargeFailSoundEvent.Play();
            }
        }

        Weapon.Owner.animator.SetBool(ChargingAnimationHash, false);
    }
    #endregion

    /// <summary>
    /// The order is sound, then rage spending, then the buff.
    /// </summary>
    protected virtual void ApplyBuff()
    {
        if (buffGetSoundEvent)
        {
            buffGetSoundEvent.Play();
        }
        
        // greatSword is null when the weapon is not a great sword, so no rage is used then.
        if (greatSword)
            greatSword.UseRageValue();
        
        Weapon.Avatar.ApplyBuff<CharacterBuff>(buffPrefab, 1f, null, true);
    }

    /// <summary>
    /// There is no fire data, so an inherited Fire call produces no attack here.
    /// </summary>
    protected override NewWeaponFireData GetFireData(int id)
    {
        return null;
    }
}
