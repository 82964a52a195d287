/*
 * Summons summonCount units on the server, puts them in the caster's faction with the caster as
 * leader, and scales their attack from caster stats, level tables, MP and power. The summoned
 * avatars are tracked in a synced list. The skill despawns when summonTimer elapses, when that
 * list is empty, or when every entry is null or dead. Despawning, including through the sequence
 * action, removes the leader from every surviving summon and kills it.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class ActiveSkill_Summon : ActiveSkill
{
    public enum ESummonType
    {
        CASTTARGET,
        CASTERPOS
    }

    [Header("Damage")]
    public int defaultDamage = 15;
    public string relatedDamage = "FireDamage";
    public float damagePercent = 0f;

    [Header("Level Related")]
    public float[] additionalHPByLevel = new float[1];
    public int[] additionalDamageByLevel = new int[1];
    public int summonCount = 1;

    [Header("Follower Damage")]
    public string followerDamageId = "Skill_StoneRabbit";

    [Header("Summon Data")]
    public ESummonType summonType;
    public GameObject summonFxPrefab;
    public EventReference summonSoundEvent;
    public GameObject unitPrefab;

    public readonly SyncList<UnitAvatar> instantiated = new SyncList<UnitAvatar>();

    public bool addCorpseRemover = true;

    [Header("Summon Time")]
    public Timer summonTimer = new Timer(30f);

    [Header("Sequence Action : Desummon")]
    public Sprite desummonIcon;

    public override int GetPossibleMaxLevel()
    {
        // The level tables can allow a higher level than the base skill; e.g. a base of 3 with
        // four HP entries gives 4.
        return Mathf.Max(base.GetPossibleMaxLevel(), additionalHPByLevel.Length, additionalDamageByLevel.Length);
    }

    public override bool HasSequenceAction => true;

    public override Sprite SequenceActionIcon => desummonIcon;
    
    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (summonTimer.Update(Time.deltaTime))
        {
            Despawn();
            return;
        }

        if (instantiated.Count == 0)
        {
            Despawn();
            return;
        }

        int nullCount = 0;
        foreach (UnitAvatar unit in instantiated)
        {
            if (unit == null || unit.IsDead)
            {
                nullCount++;
            }
        }

        // Example: with two summons, one destroyed and one dead, nullCount is 2 and the skill
        // despawns.
        if (nullCount >= instantiated.Count)
        {
            Despawn();
        }
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        SummonUnit();
    }

    public override void OnDespawn()
    {
        // The summons are dismissed before the base despawn logic runs.
        DesummonAll();

        base.OnDespawn();
    }

    private void SummonUnit()
    {
        // All positions are chosen before any unit is created, so the overlap test below cannot
        // hit summons from this same cast.
        List<Vector3> summonPosList = new List<Vector3>();
        for (int i = 0; i < summonCount; i++)
        {
            Vector2 spawnPos = Vector2.zero;

            // In CASTTARGET mode every summon uses the same point.
            if (summonType == ESummonType.CASTTARGET)
            {
                spawnPos = CastTargetPos;

                //멈추지 않고 뚫고 지나가는 것을 방지
                Vector3 dir = CastTargetPos - CastStartPos;
                RaycastHit2D cast = Physics2D.Raycast(CastStartPos, dir.normalized, dir.magnitude, CombatManager.BlockCharacterLayerMask);
                if (cast)
                {
                    // Places the unit just short of the first blocker; e.g. a hit at (3,0) with
                    // normal (-1,0) gives (2.67,0).
                    spawnPos = cast.point + cast.normal * 0.33f;
                }
            }
            else
            {
                spawnPos = (Vector2)CastStartPos + BratavexUtility.GetDiceAlignedPoint(summonCount, i);

                //해당 위치에 캐릭터가 있을 경우 소환각도 랜덤화
                if (Physics2D.CircleCast(spawnPos, 0.25f, Vector2.zero, Mathf.Infinity, CombatManager.BlockCharacterLayerMask))
                {
                    // If a circle of radius 0.25 at the chosen offset overlaps a blocking
                    // character, the position falls back to a random point within 0.1 of the
                    // caster.
                    spawnPos = (Vector2)CastStartPos + UnityEngine.Random.insideUnitCircle * 0.1f;
                }
            }

            summonPosList.Add(spawnPos);
        }

        foreach (Vector3 spawnPos in summonPosList)
        {
            CreateUnit(spawnPos);
        }
    }

    private void CreateUnit(Vector3 pos)
    {
        RpcSummonFx(pos);

        GameObject unit = Instantiate(unitPrefab, pos, Quaternion.identity, NetworkCaster.transform.parent);
        UnitAvatar avatar = unit.GetComponent<UnitAvatar>();

        if (addCorpseRemover)
        {
            unit.AddComponent<UnitAddon_CorpseRemover>();
        }

        // A caster without a client connection gets a server-owned summon; otherwise the summon is
        // spawned with the caster's object as its owner.
        if (NetworkCaster.connectionToClient == null)
        {
            NetworkServer.Spawn(unit);
        }
        else
        {
            NetworkServer.Spawn(unit, NetworkCaster.gameObject);
        }

        avatar.ChangeFaction(NetworkCaster.faction);
        avatar.SetLeader(NetworkCaster, true);

        avatar.followerDamageId = followerDamageId;

        //스탯 기반 데미지 보정 (다른 보정이 적용되지 않은 순수한 데미지)
        float statDamage = NetworkCaster.GetCustomStat(relatedDamage) * damagePercent * 0.01f;
        // Example: a stat of 40 at 50 percent gives 20. Adding defaultDamage 15 and a level entry
        // of 5 gives 40, a 10 percent MagicDamageBonus raises it to 44, and MpSkillDamage 0 with
        // power 1 leaves 44.
        statDamage += defaultDamage;

        if (additionalDamageByLevel.Length != 0)
        {
            statDamage += additionalDamageByLevel.SafeRandomAccess(Level, ArrayExtensions.ERandomAccessType.Clamp);
        }

        //캐스터의 스펠데미지 보정량
        statDamage += statDamage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);

        //MP에 의한 스펠데미지 보정
        statDamage += statDamage * (MpSkillDamage * 0.01f);

        //마지막으로 파워를 곱해줌
        statDamage *= power;

        // The cast to int drops any fraction, so 44.9 becomes 44.
        avatar.Networkattack = (int)statDamage;

        if (additionalHPByLevel.Length != 0)
        {
            // Adds the level's HP entry to the prefab's own maxHp.
            avatar.NetworkmaxHp = avatar.maxHp + additionalHPByLevel.SafeRandomAccess(Level, ArrayExtensions.ERandomAccessType.Clamp);
        }

        instantiated.Add(avatar);
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        KeywordEntity entity = KeywordDatabase.GetEntity(relatedDamage);
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();
        // The HP keyword is included only when the prefab carries a UnitAvatar.
        if (unitAvatar)
        {
            return new Loc.KeywordValue[]
            {
            new("STAT", entity.Name),
            new("HP", unitAvatar.MaxHp.ToString()),
            new("DEFAULTDAMAGE", defaultDamage.ToString()),
            new("DAMAGE", damagePercent.ToString()),
            new("DURATION", summonTimer.time.ToString()),
            };
        }
        else
        {
            return new Loc.KeywordValue[]
            {
            new("STAT", entity.Name),
            new("DEFAULTDAMAGE", defaultDamage.ToString()),
            new("DAMAGE", damagePercent.ToString()),
            new("DURATION", summonTimer.time.ToString()),
            };
        }
    }

    protected override void OnStartSequenceAction()
    {
        base.OnStartSequenceAction();

        // The sequence action dismisses the summons by ending the skill, because OnDespawn kills
        // every summon still alive.
        Despawn();
    }

    private void DesummonAll()
    {
        foreach (UnitAvatar unit in instantiated)
        {
            if (unit)
            {
                // Summons that are already dead only lose their leader.
                unit.SetLeader(null, true);
                if (!unit.IsDead)
                {
                    unit.ForceDie();
                }
            }
        }
        instantiated.Clear();
    }

    [ClientRpc]
    void RpcSummonFx(Vector2 position)
    {
        // Runs on every client; the sound plays only when an event is assigned.
        SpriteFx.Pool.Spawn(summonFxPrefab, position, null);
        if (!summonSoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(summonSoundEvent, position);
        }
    }
}
