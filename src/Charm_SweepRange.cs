/*
 * Raises the owner's special attack range and damage bonus by per-level amounts while enabled, and
 * attaches an effect to the hilt of an active greatsword. With hasSweepQuest set, each kill
 * reported through the weapon controller's OnSpecialAttack while a greatsword is held advances a
 * counter. The counter is shown in the HUD and saved per item instance. Once it reaches
 * sweepQuestKillCount, OnUpdate swaps this charm's inventory item for the reward item at the same
 * grid position, a single time.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Charm_SweepRange : Charm_Basic
{
    WeaponSimple_GreatSword greatsword;
    public GameObject weaponFxPrefab;
    public int[] sweepRangeByLevel = { 10, 20, 30 };
    public int[] sweepDamageByLevel = new int[3];

    /// <summary>
    /// rangeAdded and damageAdded hold exactly what was added to the owner's stats, so disabling or
    /// a level change can subtract the same amounts.
    /// </summary>
    int rangeAdded;
    int damageAdded;

    List<GameObject> weaponFxObjects = new List<GameObject>();


    [Header("Sweep Quest")]
    public bool hasSweepQuest = false;
    public ItemEntity reward = null;
    public int sweepQuestKillCount = 70;

    /// <summary>
    /// Kill progress; saved and loaded by item instance ID when hasSweepQuest is set.
    /// </summary>
    int killCounter = 0;
    bool questCleared = false;
    bool rewardReceived = false;

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (questCleared)
        {
            if (rewardReceived)
            {
                return;
            }

            // Position and instance ID are read before the removal, since the item is gone
            // afterwards; the reward reuses the same instance ID and grid slot.
            ItemPosition itemPos = new ItemPosition(Item.XIdx, Item.YIdx);
            GridInventory grid = Inventory;
            int itemID = Item.InstanceID;
            Debug.Log("퀘스트 달성");
            
            // ForceRemoveItem runs inside a Permission scope on this grid, which is disposed right
            // after the removal.
            using (GridInventory.Permission permission = new GridInventory.Permission(grid))
            {
                grid.ForceRemoveItem(Item.XIdx, Item.YIdx);
            }
            Debug.Log("기존 아이템 제거");
            grid.AddItemAtPosition(new ItemMetadata(itemID, reward.id, 1), itemPos, 0, true);
            Debug.Log("새로운 아이템으로 변함");
            // Stops the swap from repeating on later updates, since questCleared stays true.
            rewardReceived = true;
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string sweepRange;
        if (!showAllLevel)
        {
            // The format puts a sign on positive and zero values, so 20 becomes +20 and -5 stays
            // -5; the percent sign is added below.
            sweepRange = sweepRangeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        }
        else
        {
            // All-levels text runs from the first entry to the entry at maxLevel, like +10→30.
            sweepRange = sweepRangeByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + sweepRangeByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        string sweepDamage;
        if (!showAllLevel)
        {
            sweepDamage = sweepDamageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        }
        else
        {
            sweepDamage = sweepDamageByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + sweepDamageByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("SWEEPRANGE", sweepRange + "%", GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("SWEEPDAMAGE", sweepDamage+ "%", GetPositiveColor(virtualLevelOffset)),

            new Loc.KeywordValue("QUEST", $"{sweepQuestKillCount}"),
            new Loc.KeywordValue("REWARD", reward ? reward.Name : ""),
        };
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);

        ValidateWeapon(weapon);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (WeaponController)
        {
            WeaponController.OnSpecialAttack += HandleAttack;
        }

        rangeAdded = sweepRangeByLevel.SafeRandomAccess(CurrentLevelToIdx());
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, rangeAdded);

        damageAdded = sweepDamageByLevel.SafeRandomAccess(CurrentLevelToIdx());
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, damageAdded);

        // The HUD shows progress as count over goal, for example 12/70.
        NetworkAvatar.SetEffectHUDValue($"{GetCharmHUDID()}", $"{killCounter}/{sweepQuestKillCount}");
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        foreach (GameObject fxObject in weaponFxObjects)
        {
            GameObject.Destroy(fxObject);
        }
        weaponFxObjects.Clear();

        greatsword = null;

        if (WeaponController)
        {
            WeaponController.OnSpecialAttack -= HandleAttack;
        }

        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, -rangeAdded);
        rangeAdded = 0;

        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -damageAdded);
        damageAdded = 0;
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // Removes the stored amount, then adds the new level's amount: going from 10 to 20 gives a
        // net change of +10.
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, -rangeAdded);
        rangeAdded = sweepRangeByLevel.SafeRandomAccess(LevelToIdx(newLevel));
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackRange, rangeAdded);

        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -damageAdded);
        damageAdded = sweepDamageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
        NetworkAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, damageAdded);
    }

    public override void SaveItemOnServer(ISaveData saveData)
    {
        base.SaveItemOnServer(saveData);

        if (hasSweepQuest)
        {
            // The key includes the item's instance ID, so separate copies of the charm keep
            // separate counts.
            saveData.SetInt($"CharmSaveData_SweepRange_{Item.InstanceID}_Stack", killCounter);
        }
    }

    public override void LoadItemOnServer(ISaveData saveData)
    {
        base.LoadItemOnServer(saveData);

        if (hasSweepQuest)
        {
            killCounter = saveData.GetInt($"CharmSaveData_SweepRange_{Item.InstanceID}_Stack", 0);
        }
    }

    private void HandleAttack(CombatBehaviour combatBehaviour, DamageInstance damage, ProjectileBase projectile)
    { 
        if(questCleared)
        {
            return;
        }
        
        // Only hits made while a greatsword is equipped count.
        if (!WeaponController.currentWeapon || WeaponController.currentWeapon is not WeaponSimple_GreatSword)
        {
            return;
        }

        {
            if (combatBehaviour is UnitAvatar unit)
            {
                bool dead = false;

                // A boss counts as killed when its UnitAI_BossBasic reports IsDramaticDying; a
                // boss without that component never counts.
                if (unit.monsterType == EMonsterType.Boss)
                {
                    if (unit.TryGetComponent<UnitAI_BossBasic>(out UnitAI_BossBasic boss))
                    {
                        dead = boss.IsDramaticDying;
                    }
                }
                else
                {
                    dead = unit.IsDead;
                }

                if (dead)
                {
                    if (hasSweepQuest)
                    {
                        // The counter is incremented inside this log's interpolated string, so
                        // this line also advances the count.
                        Debug.Log($"유닛 킬! 현재까지 잡은 유닛 {++killCounter}마리");

                        if (killCounter >= sweepQuestKillCount)
                        {
                            questCleared = true;
                        }

                        NetworkAvatar.SetEffectHUDValue($"{GetCharmHUDID()}", $"{killCounter}/{sweepQuestKillCount}");
                        NetworkAvatar.SetEffectHUDFlash($"{GetCharmHUDID()}");
                        // Progress is saved into the current run after every counted kill.
                        this.SaveItemOnServer(SaveManager.CurrentRun);
                    }
                }
            }
        };
    }

    /// <summary>
    /// Drops any effect from the previous greatsword, then attaches a new one at the hilt only if
    /// the newly active weapon is a greatsword; other weapons leave greatsword null.
    /// </summary>
    private void ValidateWeapon(WeaponSimple weapon)
    {
        if (greatsword)
        {
            foreach (GameObject fxObject in weaponFxObjects)
            {
                GameObject.Destroy(fxObject.gameObject);
            }
            weaponFxObjects.Clear();

            greatsword = null;
        }

        if (weapon)
        {
            greatsword = weapon as WeaponSimple_GreatSword;
        }  

        if (greatsword)
        {
            GameObject fxObject = GameObject.Instantiate(weaponFxPrefab, greatsword.mainWeaponBody.hiltArea.transform);
            fxObject.transform.localPosition = Vector3.zero;
            fxObject.transform.localRotation = Quaternion.identity;
            weaponFxObjects.Add(fxObject);
        }
    }
}
