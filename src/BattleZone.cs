using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hand-placed battle area of a floor. The floor's generation hands it the monster phases drawn
/// from the stage's pool (phaseCount of them, fought one after another), the floor's hard battle
/// mode and the stage bonuses; its spawner fights them. Clearing it counts for the floor's quest
/// board objective and raises onClear.
/// </summary>
public class BattleZone : MonoBehaviour
{
    public RandomEnemyPhaseSpawner spawner;
    [Range(1, 10)]
    public int phaseCount = 1;

    public event Action onClear;

    private FloorGenerator floor;

    private void Awake()
    {
        if (!spawner) spawner = GetComponentInChildren<RandomEnemyPhaseSpawner>();
    }

    private void Start()
    {
        if (spawner) spawner.OnClear += HandleClear;
    }

    private void OnDestroy()
    {
        if (spawner) spawner.OnClear -= HandleClear;
    }

    /// <summary>
    /// Server: the phases are joined in order (the first decides an ambush) and given to the
    /// spawner with the hard battle mode and the bonuses.
    /// </summary>
    public void SetSpawnData(FloorGenerator floor, List<MonsterSpawnPhases> phases, string hardBattleMode, int expBonus, float additionalHPPercent, float additionalAtkPercent, int additionalDefense)
    {
        this.floor = floor;
        if (!spawner) return;

        var joined = new MonsterSpawnPhases();
        if (phases.Count > 0)
        {
            joined.difficulty = phases[0].difficulty;
            joined.ambush = phases[0].ambush;
            joined.containedFactions = phases[0].containedFactions;
        }
        foreach (var p in phases)
        {
            if (p != null) joined.phases.AddRange(p.phases);
        }

        spawner.spawnPhases = joined;
        spawner.hardBattleParameter = hardBattleMode;
        spawner.expBonus = expBonus;
        spawner.additionalHPPercent = additionalHPPercent;
        spawner.additionalAtkPercent = additionalAtkPercent;
        spawner.additionalDefense = additionalDefense;
    }

    private void HandleClear()
    {
        if (floor && floor.isServer) floor.AddQuestObjectiveProgress_BattleZoneClear();
        onClear?.Invoke();
    }
}
