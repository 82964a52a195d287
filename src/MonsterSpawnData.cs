/*
 * Describes one spawn entry in a wave: the entity, how many, where, after what delay, its monster
 * type and its share of money drop. The parameterless constructor gives one Normal monster at the
 * origin with no delay and a 100% drop. SetRandomPosition turns on isRandomPosition and stores
 * position2.
 */
using System;

// Token: 0x02000191 RID: 401
/// <summary>
/// 몬스터 단일 웨이브 개체 낭비하지말고 index 참조하게끔 짚어줌
/// </summary>
[Serializable]
public class MonsterSpawnData
{
	public MonsterSpawnData()
	{
		this.spawnEntity = null;
		this.count = 1;
		this.monsterType = EMonsterType.Normal;
		this.isRandomPosition = false;
		this.position = default(UnityEngine.Vector2);
		this.position2 = default(UnityEngine.Vector2);
		this.delayBeforeSpawn = 0f;
		this.moneyDropPercent = 100f;
	}

	public MonsterSpawnData(AvatarSpawnEntity spawnEntity, int count, UnityEngine.Vector2 position, float delayBeforeSpawn, EMonsterType monsterType)
	{
		this.spawnEntity = spawnEntity;
		this.count = count;
		this.position = position;
		this.delayBeforeSpawn = delayBeforeSpawn;
		this.isRandomPosition = false;
		this.position2 = UnityEngine.Vector2.zero;
		this.monsterType = monsterType;
		moneyDropPercent = 100f;
	}

	public void SetRandomPosition(UnityEngine.Vector2 position2)
	{
		this.isRandomPosition = true;
		this.position2 = position2;
	}

	public MonsterSpawnData GetClone()
	{
		// MemberwiseClone copies the fields shallowly, so the clone shares spawnEntity with the
		// source.
		return (MonsterSpawnData)base.MemberwiseClone();
	}

	public AvatarSpawnEntity spawnEntity;
	public bool isRandomPosition;
	public UnityEngine.Vector2 position;
	public UnityEngine.Vector2 position2;
	public float delayBeforeSpawn;

	public int count;

	public EMonsterType monsterType;

	/// <summary>
	/// This field is left out of serialization, and MonsterSpawnPhase sets it on the generated
	/// copies.
	/// </summary>
	[NonSerialized]
	public int proliferate;
	
	public float moneyDropPercent;
}
