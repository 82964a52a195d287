/*
 * Gives a physical damage bonus equal to a stored counter. The counter rises by one on each
 * perfect guard, up to maxKillCount, and falls by two each time the avatar takes server-side
 * damage, stopping at zero. Every change first subtracts the old addedDamage from the stat and
 * then adds the new value, so the stat holds only the current bonus and not a running total. The
 * counter is saved to the current run after each change and loaded per item instance. A HUD shows
 * the value while it is above zero.
 */
using static Loc;
using Mirror;
using UnityEngine;

/// <summary>
/// 퍼펙트 가드하면 데미지 + 공격 당하면 -2씩 다운
/// 최대 50
/// </summary>
public class Charm_PerfectGuardDamageQuest : Charm_Basic
{
    [SyncVar]
    public int killCount;
    [SyncVar]
    public int addedDamage;

    /// <summary>
    /// The cap for killCount, also shown as MAX in the description.
    /// </summary>
    public int maxKillCount = 50;

    [Header("Value HUD")]
    public UI_EffectHUD_Basic valueHUDPrefab;
    public string valueHUD_ID;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new KeywordValue[] {
            new KeywordValue("MAX", maxKillCount.ToString(), GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnDamagedServerside += HandleDamaged;
        NetworkAvatar.OnGuardSucceeded += HandlePerfectGuard;

        // Applies the loaded counter as the bonus. OnDisabledEffect removes the same amount, which
        // keeps the two balanced.
        addedDamage = killCount;
        NetworkAvatar.AddCustomStat(ECustomStat.PhysicalDamage, addedDamage);
        Debug.Log("Added Damage : " + addedDamage);

        // Creates the HUD only when there is a bonus to show and a HUD ID is set.
        if (killCount > 0 && valueHUD_ID != null)
        {            
            NetworkAvatar.CreateEffectHUD(valueHUD_ID, GetCharmHUDID() + "_Value");
            NetworkAvatar.SetEffectHUDValue(GetCharmHUDID() + "_Value", killCount.ToString());              
        }        
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnDamagedServerside -= HandleDamaged;
        NetworkAvatar.OnGuardSucceeded -= HandlePerfectGuard;

        // Removes exactly what was added and then zeroes it, so a second disable subtracts
        // nothing.
        NetworkAvatar.AddCustomStat(ECustomStat.PhysicalDamage, -addedDamage);
        addedDamage = 0;

        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID() + "_Value");
    }

    public override void SaveItemOnServer(ISaveData saveData)
    {
        base.SaveItemOnServer(saveData);
        // Save killCount
        saveData.SetInt($"CharmSaveData_PerfectGuardDamageQuest_{Item.InstanceID}_Stack", killCount);
    }

    public override void LoadItemOnServer(ISaveData saveData)
    {
        base.LoadItemOnServer(saveData);
        // Load killCount
        killCount = saveData.GetInt($"CharmSaveData_PerfectGuardDamageQuest_{Item.InstanceID}_Stack"); 
    }

    private void HandlePerfectGuard(DamageInstance instance, bool perfectGuard)
    {   
        // Ordinary guards leave the counter unchanged.
        if (perfectGuard == true)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.PhysicalDamage, -addedDamage);
            killCount = killCount + 1;
            // At 50, another perfect guard keeps the counter at 50 and adds no further bonus.
            if (killCount > maxKillCount)
                killCount = maxKillCount;

            addedDamage = killCount;
            NetworkAvatar.AddCustomStat(ECustomStat.PhysicalDamage, addedDamage);
            Debug.Log("Added Damage : " + addedDamage);

            if (killCount > 0)
            {
                string id = GetCharmHUDID() + "_Value";
                NetworkAvatar.CreateEffectHUD(valueHUD_ID, id);
                NetworkAvatar.SetEffectHUDValue(id, addedDamage.ToString());
                NetworkAvatar.SetEffectHUDFlash(id);
            }

            // Save
            SaveItemOnServer(SaveManager.CurrentRun);                               
        }            
    }

    private void HandleDamaged(DamageInstance obj)
    {
        NetworkAvatar.AddCustomStat(ECustomStat.PhysicalDamage, -addedDamage);
        // Each hit costs two points: 3 becomes 1, and 1 becomes 0 because of the floor below.
        killCount = killCount - 2;
        if (killCount < 0)
            killCount = 0;

        addedDamage = killCount;
        
        NetworkAvatar.AddCustomStat(ECustomStat.PhysicalDamage, addedDamage);
        Debug.Log("Added Damage : " + addedDamage);

        // At zero the HUD is removed. The next perfect guard creates it again.
        if (killCount == 0)
            NetworkAvatar.DestroyEffectHUD(GetCharmHUDID() + "_Value");
        else
            NetworkAvatar.SetEffectHUDValue(GetCharmHUDID() + "_Value", killCount.ToString());

        // Save
        SaveItemOnServer(SaveManager.CurrentRun);
    }
}
