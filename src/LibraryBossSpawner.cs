/*
 * Starts the boss short by half the armadillo's lost HP, kept within 50–100: ArmadilloHP 40 gives
 * 70.
 */
using UnityEngine;

public class LibraryBossSpawner : BossSpawner
{
    protected override float GetStartingBossHPPercent()
    {
        int armadilloHP = SaveManager.CurrentRun.GetInt("ArmadilloHP", 100);
        float damage = 100 - armadilloHP;
        return Mathf.Clamp((100 - (damage / 2)), 50, 100);
    }

    protected override bool IsSkippableBossSpawn()
    {
        return SaveManager.CurrentRun.GetBool("ArmadilloDead", false);
    }
}
