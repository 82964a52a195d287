/*
 * Rains meteor bullets around the cast target. Damage is computed once at cast. On each
 * meteorFireTimer tick, the server advances a counter and starts CreateMeteorCoroutine, which
 * finds a drop point and spawns a falling meteor there. Every third meteor lands on any free spot;
 * the others look for a spot near a hostile living unit. When the meteor flagged as last has
 * spawned, the next tick despawns the skill.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class ActiveSkill_MeteorShower : ActiveSkill
{
    public Timer meteorFireTimer = new Timer(0.5f);
    public GameObject meteorBulletPrefab;
    public int[] numberOfMeteorsByLevel = new int[3] { 12, 15, 18 };
    
    [Header("Damage")]
    public float[] defaultDamageByLevel = new float[3] { 16f, 18f, 20f };
    public string relatedDamage = nameof(ECustomStat.FireDamage);
    public float[] damagePercentByLevel = new float[3] { 150, 160, 170 };
    public string damageId = "Skill_MeteorShower";
    public EDamageElementalType elementalType = EDamageElementalType.Fire;
    
    /// <summary>
    /// Counts ticks since cast and decides which meteors search and which one is last.
    /// </summary>
    int meteorFireCounter = 0;
    /// <summary>
    /// Set by the coroutine of the final meteor; the field is read only on later timer ticks.
    /// </summary>
    private bool isLastMeteor = false;
    float calculatedDamage = 0f;
    

    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel(), defaultDamageByLevel.Length, damagePercentByLevel.Length, numberOfMeteorsByLevel.Length);
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();
        
        float baseDamage;
        // Same damage formula as the other skills: flat level damage plus a percent of the related
        // stat, compounded by the bonuses and multiplied by power.
        baseDamage = defaultDamageByLevel.SafeRandomAccess(this.Level) + NetworkCaster.GetCustomStat(this.relatedDamage) * (damagePercentByLevel.SafeRandomAccess(this.Level)) * 0.01f;
        baseDamage += baseDamage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        baseDamage += baseDamage * (MpSkillDamage * 0.01f);
        
        baseDamage *= power;

        calculatedDamage = baseDamage;
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (meteorFireTimer.Update(UnityEngine.Time.deltaTime))
        {
            if (isLastMeteor)
            {
                Despawn();
                return;
            }

            int totalNumberOfMeteor = numberOfMeteorsByLevel.SafeRandomAccess(Level);

            meteorFireCounter++;
            // With 12 meteors for the level, counter values 1 to 11 start a coroutine. Value 11 is
            // flagged last, and values 3, 6 and 9 do not search for enemies.
            if (meteorFireCounter < totalNumberOfMeteor)
            {
                bool search = (meteorFireCounter % 3 != 0);
                bool last = (meteorFireCounter >= totalNumberOfMeteor - 1);
                
                StartCoroutine(CreateMeteorCoroutine(search, last));
            }
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        KeywordEntity b = KeywordDatabase.GetEntity(this.relatedDamage);

        var keywords = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", b.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("COUNT", numberOfMeteorsByLevel.SafeRandomAccess(level).ToString()),
        };

        return keywords;
    }

    IEnumerator CreateMeteorCoroutine(bool searchEnemy, bool isLastMeteor)
    {
        int count = 0;
        Vector2 point;
        while (true)
        {
            // After 100 attempts the coroutine gives up: no meteor is spawned and the last flag is
            // not set.
            if (count >= 100)
            {
                Debug.Log("CreateMeteorCoroutine : count >= 100");
                yield break;
            }

            // Candidates are random points within 6.5 units of the cast target.
            point = (Vector2)CastTargetPos + UnityEngine.Random.insideUnitCircle * 6.5f;
            Collider2D hit = Physics2D.OverlapPoint(point, CombatManager.TileLayerMask);
            // A point over a tile is rejected, and the next attempt waits one frame.
            if (hit)
            {
                count++;
                yield return null;
                continue;
            }

            if (!searchEnemy)
            {
                break;
            }

            // After 60 attempts the search is dropped, so the next point that is not on a tile is
            // accepted.
            if (count > 60)
            {
                searchEnemy = false;
            }
            
            List<UnitAvatar> spawnedUnits = (CombatManager.Instance) ? CombatManager.Instance.AllCreatures : null;
            
            bool found = false;
            if (spawnedUnits != null)
            {
                foreach (var creature in spawnedUnits)
                {
                    if (creature == false)
                        continue;
                    if (creature.IsDead)
                        continue;
                    if (CombatManager.ContainsAttackableFaction(NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), creature.faction) == false)
                        continue;

                    // A point counts as found when any living hostile unit is within one unit of
                    // it.
                    if (Vector3.Distance(creature.transform.position, point) <= 1.0f)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (found)
            {
                break;
            }

            // A miss with no tile hit retries in the same frame, without yielding.
            count++;
        }
        
        // The meteor starts from a random height of 8 to 12, up to 0.5 units off the landing
        // point, and falls onto it.
        var spawned = Bullet.Pool.Spawn(meteorBulletPrefab, point, true, EDamageFromType.Magic, damageId, calculatedDamage, 25, 1.5f, NetworkCaster, NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic),
            UnityEngine.Random.Range(8f, 12f), point - UnityEngine.Random.insideUnitCircle * 0.5f, point, null, null, 0f, elementalType);
        OnCreateProjectile?.Invoke(spawned);

        if (isLastMeteor)
        {
            // The parameter hides the field of the same name, so the field is set through this.
            this.isLastMeteor = isLastMeteor;
            Debug.Log("Last Meteor Requested");
        }
    }
}
