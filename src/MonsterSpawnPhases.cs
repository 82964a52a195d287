/*
 * Holds a list of wave phases with difficulty and ambush settings. GeneratePhaseData builds a
 * fresh copy for a player count by scaling each phase in order through GenerateSpawnData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MonsterSpawnPhases
{
	// Token: 0x060003FC RID: 1020 RVA: 0x000218EC File Offset: 0x0001FAEC
	public MonsterSpawnPhases GeneratePhaseData(int multiplayerCount, int proliferate)
	{
		MonsterSpawnPhases monsterSpawnPhases = new MonsterSpawnPhases();
		// Only difficulty, ambush and the scaled phases are carried into the generated copy.
		monsterSpawnPhases.difficulty = difficulty;
		monsterSpawnPhases.ambush = ambush;
		monsterSpawnPhases.phases = new List<MonsterSpawnPhase>();
		foreach (MonsterSpawnPhase monsterSpawnPhase in phases)
		{
			monsterSpawnPhases.phases.Add(monsterSpawnPhase.GenerateSpawnData(multiplayerCount, proliferate));
		}
		return monsterSpawnPhases;
	}

	// Token: 0x040004FE RID: 1278
	[Range(0f, 20f)]
	public int difficulty;

	// Token: 0x04000505 RID: 1285
	public bool ambush;

	public string[] containedFactions = new string[0];

	// Token: 0x04000508 RID: 1288
	public List<MonsterSpawnPhase> phases = new List<MonsterSpawnPhase>();
}
