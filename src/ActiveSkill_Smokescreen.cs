/*
 * Keeps a smoke cloud around the cast start point on the server. Each update it finds living units
 * within smokeRadius, gives the caster's allies the smoke buff and ends it for those who left.
 * Every unit seen gets a budget of three evades, which the OnEvade handler counts down while that
 * unit's buff exists. A unit whose budget reaches zero loses the buff and is then ignored. The
 * skill despawns when smokescreenTimer runs out or the caster's own budget is spent, and it ends
 * the buff on every tracked unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkill_Smokescreen : ActiveSkill
{
    [Header("Smokescreen")]
    public Timer smokescreenTimer = new Timer(10f, false, false);
    public CharacterBuff smokeBuffPrefab;

    public SmokescreenParticle particle;
    public float smokeRadius = 1.5f;

    /// <summary>
    /// Remaining evades per unit. Entries last for the whole cast, so a unit that leaves and comes
    /// back keeps its count.
    /// </summary>
    private Dictionary<CombatBehaviour, int> evadeCheckList = new Dictionary<CombatBehaviour, int>();

    /// <summary>
    /// Fixed buffer for the non-allocating cast; any hits beyond 20 in one update are dropped.
    /// </summary>
    private RaycastHit2D[] cachedHits = new RaycastHit2D[20];
    private Timer checkTimer = new Timer(0.1f);

    /// <summary>
    /// Allies that held the buff on the previous update, compared with this update's results to
    /// find who left.
    /// </summary>
    private List<UnitAvatar> unitInSmokeList = new List<UnitAvatar>();

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        // The caster counts as spent only after it has been seen in the smoke and has evaded three
        // times.
        if (smokescreenTimer.Update(Time.deltaTime) || (evadeCheckList.ContainsKey(NetworkCaster) && evadeCheckList[NetworkCaster] == 0))
        {
            Despawn();
            return;
        }

        List<UnitAvatar> results = new List<UnitAvatar>();

        int hitCount = Physics2D.CircleCastNonAlloc(CastStartPos, smokeRadius, Vector2.zero, cachedHits, 0f, CombatManager.Topdown1FLayerMask);
        for (int i = 0; i < hitCount; i++)
        {
            if (cachedHits[i].transform == null)
            {
                continue;
            }

            Hitbox hitbox = cachedHits[i].transform.GetComponent<Hitbox>();
            CombatBehaviour target = hitbox != null ? hitbox.GetCombatBehaviour(0) : null;

            if (target)
            {
                UnitAvatar unitTarget = target as UnitAvatar;
                if (unitTarget == null || unitTarget.IsDead)
                {
                    continue;
                }

                //회피체크
                if (!evadeCheckList.ContainsKey(target))
                {
                    // Units of either faction get an entry here, but only allies receive the buff
                    // below.
                    evadeCheckList.Add(target, 3);
                }
                else if(evadeCheckList[unitTarget] == 0)
                {
                    continue;
                }

                if (NetworkCaster.faction == unitTarget.faction)
                {
                    CharacterBuff instanceBuff = unitTarget.GetBuffInstanceByPrefab(smokeBuffPrefab);  //기존에 있던 버프가 있다면 재사용
                    // The handler is subscribed only when a new buff is created, so a unit that
                    // stays in the smoke is not hooked twice.
                    if (!instanceBuff)
                    {
                        CharacterBuff newBuff = unitTarget.ApplyBuff(smokeBuffPrefab);
                        newBuff.onDestroy += Buff_OnDestroy;

                        unitTarget.OnEvade += TargetUnit_OnEvade;
                        unitInSmokeList.Add(unitTarget);
                    }
                    results.Add(unitTarget);
                }
            }
        }

        //범위 외에 벗어난 애들은 버프 해제
        {
            foreach (UnitAvatar unitTarget in unitInSmokeList)
            {
                if (unitTarget == null)
                {
                    continue;
                }

                if (!results.Contains(unitTarget))
                {
                    // Ended buffs unsubscribe through Buff_OnDestroy, so a unit that comes back
                    // later gets a fresh buff and hook. Units with a spent budget are skipped
                    // above and also end up here.
                    unitTarget.ForcedEndBuff(smokeBuffPrefab);
                }
            }
            unitInSmokeList.Clear();
            unitInSmokeList.AddRange(results);
        }
    }

    private void TargetUnit_OnEvade(DamageInstance obj)
    {
        if (obj.victim == null)
        {
            return;
        }

        //대상 유닛의 회피횟수가 남아있을 때, 회피차감
        if (evadeCheckList.ContainsKey(obj.victim) && evadeCheckList[obj.victim] > 0)
        {
            // Example: a unit starting at 3 drops to 2, then 1, then 0, and at 0 its buff is
            // ended.
            evadeCheckList[obj.victim]--;

            //횟수를 전부 소진하면 버프 제거
            if (evadeCheckList[obj.victim] == 0)
            {
                UnitAvatar unitTarget = obj.victim as UnitAvatar;
                if (unitTarget != null)
                {
                    unitTarget.ForcedEndBuff(smokeBuffPrefab);
                }
            }
        }
    }

    private void Buff_OnDestroy(CharacterBuff buff)
    {
        buff.NetworkTarget.OnEvade -= TargetUnit_OnEvade;
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        if (particle)
        {
            // Detaching the particle lets it keep playing apart from this object;
            // SmokescreenParticle destroys itself once both of its systems run empty after Stop.
            particle.transform.parent = transform.parent;
        }
    }

    public override void OnDespawn()
    {
        base.OnDespawn();

        if (particle)
        {
            particle.Stop();
        }

        foreach (var pair in evadeCheckList)
        {
            if (pair.Key == null)
            {
                continue;
            }

            UnitAvatar unit = pair.Key as UnitAvatar;
            unit.ForcedEndBuff(smokeBuffPrefab);
        }
        evadeCheckList.Clear();
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        return new Loc.KeywordValue[]
        {
            new("DURATION", smokescreenTimer.time.ToString("#.#"))
        };
    }
}
