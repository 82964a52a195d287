using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A stage of a chapter (RaceEntity.stages): its first floor, the monster pools its floors draw
/// from and the stat bonuses of its monsters. GenerateStage lays out the stage's floors.
/// </summary>
public abstract class StageEntity : ScriptableObject
{
    [Header("Name")]
    public LocalizedString aName = new LocalizedString("Stage_AAA_Name");
    public Sprite worldMapBackgroundSprite;

    [Header("Floors")]
    public FloorGenerator firstFloor;
    /// <summary>Vertical distance between two node rows on the world map.</summary>
    public int distanceBetweenNodes = 100;

    [Header("Monster Bonus")]
    public int additionalEXP;
    public float additionalHP;
    public float additionalATK;
    public int additionalDEF;

    [Header("Monster Pool")]
    public MonsterSpawnPhases[] normalMonsterSpawnPhases = new MonsterSpawnPhases[0];
    public MonsterSpawnPhases[] weakMonsterSpawnPhases = new MonsterSpawnPhases[0];

    /// <summary>Creates the floors of this stage; stageOrder is its row in the chapter.</summary>
    public abstract FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance);

    /// <summary>
    /// The pool entries of the given difficulty (clamped to 0..20); when there are none, those of the
    /// highest difficulty below it. With main factions given, entries that contain one of them are
    /// preferred.
    /// </summary>
    public MonsterSpawnPhases[] GenerateMonsterSpawnData(int difficulty, string[] mainEnemyFactions = null)
    {
        difficulty = Mathf.Clamp(difficulty, 0, 20);
        IEnumerable<MonsterSpawnPhases> pool = normalMonsterSpawnPhases.Where(p => p != null);
        if (mainEnemyFactions != null && mainEnemyFactions.Length > 0)
        {
            var byFaction = pool.Where(p => p.containedFactions.Any(mainEnemyFactions.Contains)).ToArray();
            if (byFaction.Length > 0) pool = byFaction;
        }

        var lower = pool.Where(p => p.difficulty <= difficulty).ToArray();
        if (lower.Length == 0) return pool.Where(p => p.difficulty == pool.Min(q => q.difficulty)).ToArray();
        int best = lower.Max(p => p.difficulty);
        return lower.Where(p => p.difficulty == best).ToArray();
    }

    public MonsterSpawnPhases[] GenerateWeakMonsterSpawnData()
    {
        return weakMonsterSpawnPhases.Where(p => p != null).ToArray();
    }
}
