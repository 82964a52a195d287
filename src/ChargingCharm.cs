/*
 * Runs a recharging charm effect on the server: while the effect is enabled and the charm is not
 * yet available, Update advances chargeTimer and shows the progress on an avatar HUD entry. When
 * the charge completes it flashes that entry and spawns a completion effect. ActivateChargingCharm
 * then spends the charge, works out MP-based damage bonuses and passes them to OnFire subscribers.
 * UpdateChargeTime recomputes the charge duration from haste stats and copies it into synced
 * fields, so clients read it through GetChargeTimer. SetAvatar must run before EnableEffect or any
 * activation, because avatar is used there without a null check.
 */
using Mirror;
using System;
using UnityEngine;

public class ChargingCharm : NetworkBehaviour
{
    /// <summary>
    /// MP spent by each of the two optional damage boosts in one activation, so a single activation
    /// can spend up to twice this amount.
    /// </summary>
    public const int MPCost = 4;

    [Header("얼음무구")]
    private UnitAvatar avatar;
    /// <summary>
    /// Gates Update: while this is false the charge timer does not advance and the HUD is not
    /// touched.
    /// </summary>
    public bool isEffectEnabled;
    public string hudId = "???";
    /// <summary>
    /// Replaced with a new GUID on every EnableEffect call and used as the key for every HUD call;
    /// DisableEffect clears it.
    /// </summary>
    private string enabledEffectHUDId = "???";
    [Header("비어있으면 알아서 아티팩트 위치에 띄움")]
    public Transform fxPosition;
    public GameObject chargeCompleteFxPrefab;

    /// <summary>
    /// Base charge duration in seconds; UpdateChargeTime divides it by the haste bonus before
    /// writing it into chargeTimer.time.
    /// </summary>
    public float defaultChargeTimer = 10f;
    private Timer chargeTimer = new Timer(10f);
    /// <summary>
    /// Stays false until the first UpdateChargeTime call, and until then GetChargeTimer returns
    /// defaultChargeTimer.
    /// </summary>
    [SyncVar] public bool calculatedChargeTimer;
    public bool NetworkcalculatedChargeTimer { get => calculatedChargeTimer; set => GeneratedSyncVarSetter(value, ref calculatedChargeTimer, 1uL, null); }
    [SyncVar] public float curChargeTimerClientside;
    public float NetworkcurChargeTimerClientside { get => curChargeTimerClientside; set => GeneratedSyncVarSetter(value, ref curChargeTimerClientside, 2uL, null); }

    /// <summary>
    /// True once charged; ActivateChargingCharm requires it and clears it, which lets Update start
    /// charging again.
    /// </summary>
    public bool isAvailable;

    public bool airSlashCooldownBonus;
    public bool voluspaCooldownBonus;
    public bool ignoreCooldownBonus;

    /// <summary>
    /// Arguments, in order: amplify count, the caller's damage multiplier, the MP damage factor and
    /// the flat max-MP damage.
    /// </summary>
    public event Action<int, float, float, float> OnFire;

    public string EnabledEffectHUDId => enabledEffectHUDId;

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
            return;
        if (avatar == null)
            return;
        if (!isEffectEnabled)
            return;
        // Charging only runs while the charm is unavailable; once it is available, Update does
        // nothing until an activation clears the flag.
        if (!isAvailable)
        {
            if (chargeTimer.Update(Time.deltaTime))
            {
                isAvailable = true;
                // Recomputed here so that a change in haste stats during the charge still shows up
                // in the reported duration.
                UpdateChargeTime();
                RpcAvailable();

                avatar.SetEffectHUDFlash(enabledEffectHUDId);
                avatar.SetEffectHUDFillAmount(enabledEffectHUDId, 0f);
            }
            else
            {
                // The fill shrinks as chargeTimer.Ratio grows, matching the 0 set above when the
                // charge completes.
                avatar.SetEffectHUDFillAmount(enabledEffectHUDId, 1f - chargeTimer.Ratio);
            }
        }
    }

    public void SetAvatar(UnitAvatar avatar)
    {
        this.avatar = avatar;
    }

    public void EnableEffect()
    {
        isEffectEnabled = true;

        // A fresh id on each enable keeps the HUD entry of this enable apart from entries made by
        // earlier ones.
        enabledEffectHUDId = Guid.NewGuid().ToString();
        avatar.CreateEffectHUD(hudId, enabledEffectHUDId);
    }

    public void DisableEffect()
    {
        isEffectEnabled = false;
        avatar.DestroyEffectHUD(enabledEffectHUDId);
        // Clears the id so that later HUD calls no longer point at the destroyed entry.
        enabledEffectHUDId = "";
    }

    private void RpcAvailable()
    {
        // Falls back to the avatar's position when no fxPosition is assigned.
        Vector3 fxPosition = avatar.transform.position;
        if (this.fxPosition != null)
            fxPosition = this.fxPosition.position;
        SpriteFx sfx = SpriteFx.Pool.Spawn(chargeCompleteFxPrefab, fxPosition, null);
        sfx.SetBodyYPos(0.33f);
    }

    [Server]
    public void ActivateChargingCharm(float damageMultiplier)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void ChargingCharm::ActivateChargingCharm(System.Single)' called when server was not active");
            return;
        }
        if (!isAvailable)
            return;

        // Returning here keeps the charge, because isAvailable is cleared further down.
        if (avatar.IsDead) return;

        float dmg = 1;

        // Example: FROSTRELICMPDAMAGE 30 and MPSKILLDAMAGE 20 give dmg 1 → 1.3 → 1.56, at a cost
        // of 4 MP.
        int frostRelicMpDamage = avatar.GetCustomStatUnsafe("FROSTRELICMPDAMAGE");
        if (frostRelicMpDamage > 0 && avatar.MP >= MPCost)
        {
            avatar.UseMp(MPCost);
            dmg += dmg * (frostRelicMpDamage * 0.01f);
            int mpSkillDamage = avatar.GetCustomStatUnsafe("MPSKILLDAMAGE");
            dmg += dmg * (mpSkillDamage * 0.01f);
        }

        float maxMpDmg = 0;
        // MP is checked again after the first spend, so with MP 6 and both stats positive only the
        // first boost fires, leaving 2 MP.
        if (avatar.GetCustomStatUnsafe("FROSTRELICMPMAXMPDAMAGE") > 0 && avatar.MP >= MPCost)
        {
            avatar.UseMp(MPCost);
            // The first 50 max MP add nothing. Example: MaxMp 120 gives 70, and MPSKILLDAMAGE 20
            // makes it 84; MaxMp below 50 gives 0.
            float realMaxMp = (avatar.MaxMp - 50);
            if (realMaxMp < 0) realMaxMp = 0;
            maxMpDmg = realMaxMp;
            int mpSkillDamage = avatar.GetCustomStatUnsafe("MPSKILLDAMAGE");
            maxMpDmg += maxMpDmg * (mpSkillDamage * 0.01f);
        }

        // A stat value of 0 still gives one firing.
        int amp = 1 + avatar.GetCustomStatUnsafe("CHARGINGCHARMAMPLIFY");

        // The flag is cleared before the event fires, so a subscriber that activates again is
        // turned away until the next charge.
        isAvailable = false;
        OnFire?.Invoke(amp, damageMultiplier, dmg, maxMpDmg);
        UpdateChargeTime();
    }

    [Server]
    public void ActivateChargingCharmNoCount(float damageMultiplier)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void ChargingCharm::ActivateChargingCharmNoCount(System.Single)' called when server was not active");
            return;
        }

        if (avatar.IsDead) return;

        float dmg = 1;

        int frostRelicMpDamage = avatar.GetCustomStatUnsafe("FROSTRELICMPDAMAGE");
        if (frostRelicMpDamage > 0 && avatar.MP >= MPCost)
        {
            avatar.UseMp(MPCost);
            dmg += dmg * (frostRelicMpDamage * 0.01f);
            int mpSkillDamage = avatar.GetCustomStatUnsafe("MPSKILLDAMAGE");
            dmg += dmg * (mpSkillDamage * 0.01f);
        }

        float maxMpDmg = 0;
        if (avatar.GetCustomStatUnsafe("FROSTRELICMPMAXMPDAMAGE") > 0 && avatar.MP >= MPCost)
        {
            avatar.UseMp(MPCost);
            float realMaxMp = (avatar.MaxMp - 50);
            if (realMaxMp < 0) realMaxMp = 0;
            maxMpDmg = realMaxMp;
            int mpSkillDamage = avatar.GetCustomStatUnsafe("MPSKILLDAMAGE");
            maxMpDmg += maxMpDmg * (mpSkillDamage * 0.01f);
        }


        int amp = 1 + avatar.GetCustomStatUnsafe("CHARGINGCHARMAMPLIFY");
        
        OnFire?.Invoke(amp, damageMultiplier, dmg, maxMpDmg);
        UpdateChargeTime();
    }

    [Server]
    public void AddTimer(float t)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void ChargingCharm::AddTimer(System.Single)' called when server was not active");
            return;
        }

        chargeTimer.AddTimer(t);
    }

    [Server]
    public void ResetTimer()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void ChargingCharm::ResetTimer()' called when server was not active");
            return;
        }

        chargeTimer.Ratio = 0f;
    }

    [Server]
    public void UpdateChargeTime()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void ChargingCharm::UpdateChargeTime()' called when server was not active");
            return;
        }

        // Haste is a percentage. Example: defaultChargeTimer 10 with a total of 25 gives 10 / 1.25
        // = 8 seconds.
        int addedChargeTimerPercent = avatar.GetCustomStatUnsafe("CHARGINGCHARMBONUS");

        if (airSlashCooldownBonus)
            addedChargeTimerPercent += avatar.GetCustomStatUnsafe("AIRSLASHHASTE");
        if (voluspaCooldownBonus)
            addedChargeTimerPercent += avatar.GetCustomStatUnsafe("VOLUSPAHASTE");

        // Drops every bonus, so the duration falls back to defaultChargeTimer.
        if (ignoreCooldownBonus)
            addedChargeTimerPercent = 0;

        // A negative total does not lengthen the charge; it uses the base duration instead.
        if (addedChargeTimerPercent >= 0)
            chargeTimer.time = defaultChargeTimer / (1f + addedChargeTimerPercent * 0.01f);
        else
            chargeTimer.time = defaultChargeTimer;
        // A floor of 0.1 seconds keeps very large haste values from bringing the duration to near
        // zero.
        if (chargeTimer.time < 0.1f)
            chargeTimer.time = 0.1f;

        // Both synced fields are set, so clients can read the computed duration instead of the
        // default.
        NetworkcalculatedChargeTimer = true;
        NetworkcurChargeTimerClientside = chargeTimer.time;
    }

    public float GetChargeTimer()
    {
        // The server reads its own timer, while clients read the synced copy.
        if (!calculatedChargeTimer)
            return defaultChargeTimer;
        if (isServer)
            return chargeTimer.time;
        return curChargeTimerClientside;
    }
}
