/*
 * Keeps one networked companion unit alive beside the owning avatar while the charm is enabled.
 * The server spawns it at a free random spot near the owner and gives it the owner's faction and
 * leadership. It sets the unit's max HP bonus and attack from per-level tables, adding extra
 * attack and a JELLYFISHDOUBLEATTACK stat when isJellyfish is set. While no unit exists, OnUpdate
 * runs a revive timer, sped up by the owner's FOLLOWERREVIVE stat, and then summons again. The
 * owner's death or disabling the charm destroys the unit, and the ICompanionCharm methods build
 * display text from the prefab.
 */
using System;
using Mirror;
using UnityEngine;

public class Charm_SummonUnit : Charm_Basic, ICompanionCharm
{
    public string followerDamageId = "Charm_GoldenHandbell";
    public LocalizedString unitName = new LocalizedString("Companion_XXX"); 
    public LocalizedString HPHeader = new LocalizedString("UI_CompanionParam_HP");
    public LocalizedString DamageHeader = new LocalizedString("UI_CompanionParam_Damage");
    public LocalizedString ReviveTimeHeader = new LocalizedString("UI_CompanionParam_ReviveTime");
    public FMODUnity.StudioEventEmitter summonSound;
    public FMODUnity.StudioEventEmitter desummonSound;
    public FMODUnity.StudioEventEmitter reviveSound;
    public GameObject summonFxPrefab;
    public GameObject unitPrefab;
    public int[] damageByLevel = { 8, 15, 25, 34, 44 };
    /// <summary>
    /// Max HP bonuses in percent, indexed by LevelToIdx and passed to AddMaxHpPercent; index 2, for
    /// example, adds 30 percent.
    /// </summary>
    public int[] hpByLevel = { 10, 20, 30, 40, 50 };
    public Timer defaultReviveTimer = new Timer(20f);

    /// <summary>
    /// Assigned a unit only in Summon; Unity's object comparison makes it test false once the
    /// unit's object is destroyed, which lets OnUpdate begin a revive.
    /// </summary>
    private UnitAI_NewBasic currentUnit;
    private RaycastHit2D[] hits = new RaycastHit2D[10];
    
    [Header("Follower Jellyfish Bonus Flag")]
    public bool isJellyfish;
    /// <summary>
    /// JELLYFISHDOUBLEATTACK amount currently added to the unit, kept so a later refresh can
    /// subtract exactly that amount before adding the new value.
    /// </summary>
    private int appliedJellyfishAttackSpeed;

    private bool chaoticMode;

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (NetworkAvatar.IsDead)
        {
            if (currentUnit)
            {
                currentUnit.Avatar.SetLeader(null, true);
                NetworkServer.Destroy(currentUnit.gameObject);
                currentUnit = null;
            }
        }
        else
        {
            if (!currentUnit)
            {
                // FOLLOWERREVIVE is a percent speed-up: a stat of 50 gives mult 1.5, so the 20
                // second timer completes after about 13.3 seconds of play.
                float mult = 1f + NetworkAvatar.GetCustomStatUnsafe("FOLLOWERREVIVE") / 100f;
                if (defaultReviveTimer.Update(Time.deltaTime * mult))
                {
                    // When no free spot is found, the timer is set to Ratio 0.8 instead of
                    // starting over; currentUnit stays null, so Summon is tried again the next
                    // time the timer fires.
                    if (!Summon())
                    {
                        defaultReviveTimer.Ratio = 0.8f;
                    }
                }
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        defaultReviveTimer.SetTimer(0);
        if (!Summon())
        {
            defaultReviveTimer.Ratio = 0.8f;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (currentUnit)
        {
            // The RPC goes out before the unit is destroyed and the field cleared, because
            // RpcDesummon reads currentUnit's position for its sound and effect.
            RpcDesummon();
            currentUnit.Avatar.SetLeader(null, true);
            NetworkServer.Destroy(currentUnit.gameObject);
            currentUnit = null;
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        if (currentUnit)
        {
            // The old level's HP bonus is undone before the new one is added, so bonuses do not
            // pile up across level changes; moving from index 0 to 1 subtracts 10 and adds 20.
            currentUnit.Avatar.AddMaxHpPercent(-hpByLevel.SafeRandomAccess(LevelToIdx(oldLevel)), true);
            currentUnit.Avatar.AddMaxHpPercent(hpByLevel.SafeRandomAccess(LevelToIdx(newLevel)), true);
            currentUnit.Avatar.attack = damageByLevel.SafeRandomAccess(LevelToIdx(newLevel));
            
            if (isJellyfish && NetworkAvatar)
            {
                int jellyfishBasicDamage = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHBASICDAMAGE");
                // Adds JELLYFISHBASICDAMAGE percent of the base attack, truncated: a base of 15
                // with a stat of 20 gives 15 + 3 = 18.
                currentUnit.Avatar.attack += (int)(currentUnit.Avatar.attack * jellyfishBasicDamage / 100f);
                int ATKS = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK");
                // Subtracting the previously applied amount and then adding the current one leaves
                // the unit with only the latest value.
                currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", -appliedJellyfishAttackSpeed);
                appliedJellyfishAttackSpeed = ATKS;
                currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", ATKS);
            }
        }
    }
    
    /// <summary>
    /// Recomputes the live unit's attack and JELLYFISHDOUBLEATTACK from the current level and the
    /// owner's current stats, leaving max HP untouched.
    /// </summary>
    public void UpdateUnitForJellyfish()
    {
        if (currentUnit)
        {
            currentUnit.Avatar.attack = damageByLevel.SafeRandomAccess(CurrentLevelToIdx());

            if (isJellyfish && NetworkAvatar)
            {
                int jellyfishBasicDamage = (int)(currentUnit.Avatar.attack * NetworkAvatar.GetCustomStatUnsafe("JELLYFISHBASICDAMAGE") / 100f);
                currentUnit.Avatar.attack += jellyfishBasicDamage;
                int ATKS = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK");
                currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", -appliedJellyfishAttackSpeed);
                appliedJellyfishAttackSpeed = ATKS;
                currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", ATKS);
            }
        }
    }

    private bool Summon()
    {
        // Up to 100 random positions are tested; a success breaks out with tryCount still
        // positive, so zero means every try was blocked.
        int tryCount = 100;

        Vector3 spawnPosition;
        float spaceCheckSize = 0f;

        if (unitPrefab.TryGetComponent<TopdownActorRenderingMetadata>(out TopdownActorRenderingMetadata metadata))
        {
            spaceCheckSize = metadata.size.x;
        }

        do
        {
            Vector3 spawnDirection = UnityEngine.Random.insideUnitCircle;
            spawnPosition = NetworkAvatar.transform.position + spawnDirection.normalized * UnityEngine.Random.Range(0.5f, 2f);

            Vector2 checkRay = spawnPosition - NetworkAvatar.transform.position;
            // First check: nothing on the blocking layers lies between the owner and the point,
            // with the ray extended by three quarters of the unit width so the unit's body also
            // clears walls.
            int hitsCount = Physics2D.RaycastNonAlloc(NetworkAvatar.transform.position, checkRay.normalized, hits, checkRay.magnitude + spaceCheckSize * 0.75f, CombatManager.BlockCharacterLayerMask);

            if (hitsCount == 0)
            {
                // Second check: a cast with zero direction only tests for overlaps of a circle of
                // radius 0.75 times the unit width at the point itself.
                hitsCount = Physics2D.CircleCastNonAlloc(spawnPosition, spaceCheckSize * 0.75f, Vector2.zero, hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask);
                if (hitsCount == 0)
                {
                    break;
                }
            }

            tryCount--;
        }
        while (tryCount > 0);

        if (tryCount <= 0)
        {
            return false;
        }

        GameObject spawnee = GameObject.Instantiate(unitPrefab, spawnPosition, Quaternion.identity, NetworkAvatar.transform.parent);
        currentUnit = spawnee.GetComponent<UnitAI_NewBasic>();

        // Spawning with this charm's object as owner gives the unit the same owning connection.
        NetworkServer.Spawn(spawnee, gameObject);
        spawnee.AddComponent<UnitAddon_CorpseRemover>();

        currentUnit.Avatar.ChangeFaction(NetworkAvatar.faction);
        currentUnit.Avatar.SetLeader(NetworkAvatar, true);
        currentUnit.Avatar.OnDie += HandleUnitDie;
        currentUnit.Avatar.followerDamageId = followerDamageId;
        currentUnit.Avatar.AddMaxHpPercent(hpByLevel.SafeRandomAccess(CurrentLevelToIdx()), true);
        currentUnit.Avatar.attack = damageByLevel.SafeRandomAccess(CurrentLevelToIdx());
        
        if (isJellyfish && NetworkAvatar)
        {
            int jellyfishBasicDamage = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHBASICDAMAGE");
            currentUnit.Avatar.attack += (int)(currentUnit.Avatar.attack * jellyfishBasicDamage / 100f);
            int ATKS = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK");
            appliedJellyfishAttackSpeed = ATKS;
            currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", ATKS);
        }

        if(chaoticMode)
        {
            currentUnit.Avatar.isForcedChaosDamage = true;
        }
        
        RpcSummon(spawnPosition);

        return true;
    }

    [ClientRpc]
    private void RpcSummon(Vector3 pos)
    {
        if (summonSound)
        {
            summonSound.transform.position = pos;
            summonSound.Play();
        }

        SpriteFx.Pool.Spawn(summonFxPrefab, pos);
    }

    [ClientRpc]
    private void RpcDesummon()
    {
        if (currentUnit)
        {
            if (desummonSound)
            {
                desummonSound.transform.position = currentUnit.transform.position;
                desummonSound.Play();
            }

            SpriteFx.Pool.Spawn(summonFxPrefab, currentUnit.transform.position);
        }
    }

    /// <summary>
    /// Clears leadership and unhooks itself but keeps currentUnit; the revive starts only once the
    /// unit no longer tests true, for example after its object is destroyed.
    /// </summary>
    private void HandleUnitDie(DamageInstance obj)
    {
        currentUnit.Avatar.SetLeader(null, true);
        currentUnit.Avatar.OnDie -= HandleUnitDie;
    }



    public string GetCompanionName(int level)
    {
        return unitName.ToString();
    }

    public Sprite GetCompanionIcon(int level)
    {
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();

        if (unitAvatar)
        {
            return unitAvatar.MiniFaceChipSprite;
        }

        return null;
    }

    public string GetCompanionDescription(int level)
    {
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();

        if (unitAvatar)
        {
            return unitAvatar.Name;
        }

        return "";
    }

    public string GetCompanionParamHeader(int level)
    {
        return HPHeader.ToString() + "\n" + DamageHeader.ToString() + "\n" + ReviveTimeHeader.ToString();
    }

    /// <summary>
    /// Returns values in the header order: MaxHp 100 at index 2 gives 130, then the table damage,
    /// then the revive time, such as 20, with at most one decimal. Jellyfish bonuses and
    /// FOLLOWERREVIVE are not included.
    /// </summary>
    public string GetCompanionParamValue(int level)
    {
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();

        if (unitAvatar)
        {
            int HPMax = (int)(unitAvatar.MaxHp + unitAvatar.MaxHp * hpByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
            int dmg = damageByLevel.SafeRandomAccess(LevelToIdx(level));
            float reviveTime = defaultReviveTimer.time;
            return $"{HPMax}\n{dmg}\n{reviveTime:0.#}";
        }

        return "ERROR";
    }

    public void SetChaoticMode(bool value)
    {
        chaoticMode = value;

        if (currentUnit)
        {
            if (chaoticMode)
            {
                currentUnit.Avatar.isForcedChaosDamage = true;
            }
            else
            {
                currentUnit.Avatar.isForcedChaosDamage = false;
            }
        }
    }
}
