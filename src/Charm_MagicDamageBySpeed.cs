/*
 * Converts the owner's extra move speed into a capped magic damage bonus. Each time updateTiemr
 * reports an elapsed interval, OnUpdate compares the speed percentage with the last one checked.
 * On a change, UpdateDamage removes the previous bonus from MagicDamageBonus and adds the new one.
 * The applied amount lives in the addedDamage SyncVar, whose hook keeps an effect HUD in step.
 * Enabling, disabling and level changes rerun or undo the same steps.
 */
using Mirror;
using UnityEngine;

public class Charm_MagicDamageBySpeed : Charm_Basic
{
    public int[] magicDamageByLevel = { 10, 20, 30 };
    [SyncVar(hook = "HookDamage")]
    public int addedDamage;

    /// <summary>
    /// Weaver-made setter of addedDamage: stores the value and runs HookDamage on a change.
    /// </summary>
    public int NetworkaddedDamage
    {
        get { return addedDamage; }
        set
        {
            int oldValue = addedDamage;
            if (oldValue == value) return;
            addedDamage = value;
            HookDamage(oldValue, value);
        }
    }

    public Timer updateTiemr = new Timer(1);
    /// <summary>
    /// Speed percentage at the last recompute. A match skips the work.
    /// </summary>
    int lastCheckedSpeed = 0;

    [Header("Value HUD")]
    public UI_EffectHUD_Basic valueHUDPrefab;
    public string valueHUD_ID;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damageString;
        if (!showAllLevel)
        {
            int levelIdx = LevelToIdx(level);
            var value = magicDamageByLevel.SafeRandomAccess(levelIdx);
            damageString = value.ToString("+0;-#");
        }
        else
        {
            damageString = magicDamageByLevel.SafeRandomAccess(0).ToString("+0;-#")
                            + "→" + magicDamageByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("DAMAGE", damageString, GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnUpdate()
    {
        if (updateTiemr.Update(Time.deltaTime))
        {
            // Speed is measured as percent above the base multiplier: 1.25 gives 25 and 0.9 gives
            // -10.
            int tempSpeed = Mathf.RoundToInt((NetworkAvatar.moveSpeedMultiplier - 1) * 100);
            if (lastCheckedSpeed != tempSpeed)
            {
                UpdateDamage();
            }
        }
        base.OnUpdate();
    }

    private void UpdateDamage()
    {
        // 초기화
        if (addedDamage != 0)
        {
            // The old bonus must come off before the new one is set, or the stat would keep every
            // past value.
            NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -addedDamage);
        }
        // 증가된 값이 구해짐
        int speed = Mathf.RoundToInt((NetworkAvatar.moveSpeedMultiplier - 1) * 100);
        // The bonus is clamped between 0 and the level's cap. With a cap of 20, a speed of 25
        // yields 20, and a speed of -10 yields 0, which also skips the add below.
        NetworkaddedDamage = Mathf.Clamp(speed, 0, magicDamageByLevel.SafeRandomAccess(CurrentLevelToIdx()));
        if (speed > 0)
        {
            // 스탯으로 더해줌
            NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, addedDamage);
        }
        lastCheckedSpeed = speed;
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        UpdateDamage();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        // 초기화
        if (addedDamage != 0)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -addedDamage);
        }

        lastCheckedSpeed = 0;
        // Setting zero through the property runs HookDamage, which removes the value HUD.
        NetworkaddedDamage = 0;
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // 초기화
        if (addedDamage != 0)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -addedDamage);
        }
        // 증가된 값이 구해짐
        int speed = Mathf.RoundToInt((NetworkAvatar.moveSpeedMultiplier - 1) * 100);
        // Same steps as UpdateDamage, but the cap comes from newLevel.
        NetworkaddedDamage = Mathf.Clamp(speed, 0, magicDamageByLevel.SafeRandomAccess(LevelToIdx(newLevel)));
        if (speed > 0)
        {
            // 스탯으로 더해줌
            NetworkAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, addedDamage);
        }
        lastCheckedSpeed = speed;
    }

    /// <summary>
    /// Runs only on a real change of value. Zero removes the HUD, leaving zero creates it, and any
    /// nonzero value updates its text and flashes it.
    /// </summary>
    private void HookDamage(int oldValue, int newValue)
    {
        string hudID = GetCharmHUDID() + "_Value";
        if (newValue == 0)
        {
            NetworkAvatar.DestroyEffectHUD(hudID);
        }
        else
        {
            if (oldValue == 0)
            {
                NetworkAvatar.CreateEffectHUD(valueHUD_ID, hudID);
            }
            NetworkAvatar.SetEffectHUDValue(hudID, newValue.ToString());

            if (oldValue != newValue)
            {
                NetworkAvatar.SetEffectHUDFlash(valueHUD_ID);
            }
        }
    }
}
