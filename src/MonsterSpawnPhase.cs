/*
 * Builds a scaled copy of a wave for a given player count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class MonsterSpawnPhase
{
	public MonsterSpawnPhase GenerateSpawnData(int multiplayerCount, int proliferate)
	{
		MonsterSpawnPhase monsterSpawnPhase = new MonsterSpawnPhase();
		monsterSpawnPhase.clearType = this.clearType;
		monsterSpawnPhase.spawnDatas = new List<MonsterSpawnData>();
		float num = 0f;
		// Two players add 45% more entries and more than two add 90%, while one or zero players
		// keep the original count.
		if (multiplayerCount == 2)
		{
			num = 0.45f;
		}
		else if(multiplayerCount > 2)
		{
			num = 0.9f;
		}
		float num2 = 1f + num;
		// For example, 4 entries with 3 players give RoundToInt(4 × 1.9) = 8 clones, with indexes
		// past the end taken in Repeat mode.
		for (int i = 0; i < UnityEngine.Mathf.RoundToInt((float)this.spawnDatas.Count * num2); i++)
		{
			monsterSpawnPhase.spawnDatas.Add(this.spawnDatas.SafeRandomAccess(i, ArrayExtensions.ERandomAccessType.Repeat).GetClone());
		}
		foreach (MonsterSpawnData monsterSpawnData in monsterSpawnPhase.spawnDatas)
		{
			// Dividing by the same factor keeps the money per phase close to the original, so 4
			// entries at 100% become 8 at about 52.6%.
			monsterSpawnData.moneyDropPercent /= num2;
			monsterSpawnData.proliferate = proliferate;
		}
		return monsterSpawnPhase;
	}

	// Token: 0x040004F8 RID: 1272
	public SpawnPhaseClearType clearType = SpawnPhaseClearType.FEWREMAINING;

	// Token: 0x040004F9 RID: 1273
	public List<MonsterSpawnData> spawnDatas = new List<MonsterSpawnData>();
}
