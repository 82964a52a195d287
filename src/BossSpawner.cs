using UnityEngine;

/// <summary>
/// A seed boss spawner whose boss may start hurt. Once the boss is out, the server sets its hp to
/// GetStartingBossHPPercent of its MaxHp, once. IsSkippableBossSpawn tells whether this boss's
/// appearance may be skipped (by default it may).
/// </summary>
public class BossSpawner : SeedBossSpawner
{
    private UnitAvatar startingHpAppliedTo;

    protected virtual float GetStartingBossHPPercent()
    {
        return 100f;
    }

    protected virtual bool IsSkippableBossSpawn()
    {
        return true;
    }

    private void LateUpdate()
    {
        if (!isServer || !bossObject || bossObject == startingHpAppliedTo)
        {
            return;
        }

        startingHpAppliedTo = bossObject;
        float percent = Mathf.Clamp(GetStartingBossHPPercent(), 1f, 100f);
        if (percent < 100f)
        {
            bossObject.Networkhp = bossObject.MaxHp * percent / 100f;
        }
    }
}
