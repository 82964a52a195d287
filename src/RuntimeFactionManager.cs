/*
 * Holds the synced faction relation state and answers who is hostile to whom. Each faction gets a
 * single-bit layer, and directional relation values keyed by pairs of faction names are banded
 * into five tiers. A tier plus the asking side's personality picks Friendly, Neutral or Hostile
 * from fixed tables, and GetAttackableFactionLayer ORs the layers of hostile factions, plus
 * temporary enemies, into one mask. The server must run CreateNewRelation before these queries
 * mean anything, since it assigns the layers and the starting values. Awake fills the tables and
 * sets the static Instance.
 */
using HeathenEngineering.SteamworksIntegration.API;
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RuntimeFactionManager : NetworkBehaviour
{
    /// <summary>
    /// Masks are bit sets of faction layers. 0 matches no faction, and AllDamagedLayer, with the
    /// lower 32 bits set, is the mask given to a side with no faction.
    /// </summary>
    public const long NoDamagedLayer = 0;
    public const long AllDamagedLayer = 0xFFFF_FFFF;
    /// <summary>
    /// Set by the latest Awake; OnDestroy clears it only while it still points to this component.
    /// </summary>
    public static RuntimeFactionManager Instance { get; private set; }

    /// <summary>
    /// The table below is used by GetRelationBehaviour when either faction name is empty, keyed by
    /// the personality of the asking side.
    /// </summary>
    [Header("Cached Table")]
    // 중립 성향 세력의 테이블 값
    readonly Dictionary<EPersonality, ERelationBehaviour> neutralBeheviour = new Dictionary<EPersonality, ERelationBehaviour>();

    // 관계 단계, 세력 성향으로 해당 단계랑 대화하는것을 결정한다.
    readonly Dictionary<int, Dictionary<EPersonality, ERelationBehaviour>> relationBehaviourByPersonality 
        = new Dictionary<int, Dictionary<EPersonality, ERelationBehaviour>>();

    /// <summary>
    /// Keys are from/target strings, so each relation is one-way and the reverse pair has its own
    /// value.
    /// </summary>
    [Header("Relations")]
    // 세력 관계 테이블
    public readonly SyncDictionary<string, int> relationValues = new SyncDictionary<string, int>();
    /// <summary>
    /// The next bit to hand out. It starts at 1 and doubles per faction, so the first three
    /// factions by name get 1, 2 and 4.
    /// </summary>
    int layer = 1;
    /// <summary>
    /// Maps each faction name to its single-bit layer; FindFactionLayer turns unknown names into 0.
    /// </summary>
    public readonly SyncDictionary<string, long> factionLayers = new SyncDictionary<string, long>();
    /// <summary>
    /// For each faction, a mask of factions treated as hostile regardless of tier; it is checked
    /// before the tier table.
    /// </summary>
    public readonly SyncDictionary<string, long> tempDynamicEnemies = new SyncDictionary<string, long>();

    /// <summary>
    /// These lists are indexed directly by tier, so each needs an entry for every tier from 0 to 4
    /// that callers pass.
    /// </summary>
    [Header("Icons")]
    public List<LocalizedString> relationTierText = new List<LocalizedString>();
    public List<Sprite> relationTierIcon = new List<Sprite>();
    public List<Color> relationTierColor = new List<Color>();

    private void Awake()
    {
        Instance = this;

        // 세력 성향에 따른 디폴트 관계
        neutralBeheviour[EPersonality.Gentle] = ERelationBehaviour.Friendly;
        neutralBeheviour[EPersonality.Rational] = ERelationBehaviour.Neutral;
        neutralBeheviour[EPersonality.Aggressive] = ERelationBehaviour.Hostile;
        neutralBeheviour[EPersonality.Exclusive] = ERelationBehaviour.Neutral;
        neutralBeheviour[EPersonality.Inclusive] = ERelationBehaviour.Friendly;

        // 0
        relationBehaviourByPersonality[0] = new Dictionary<EPersonality, ERelationBehaviour>();
        // Rows run from tier 0, the worst relation, to tier 4, the best, and each row covers all
        // five listed personalities. Gentle is friendly at every tier, while Inclusive is hostile
        // only at tier 0.
        relationBehaviourByPersonality[0][EPersonality.Inclusive] = ERelationBehaviour.Hostile;
        relationBehaviourByPersonality[0][EPersonality.Gentle] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[0][EPersonality.Rational] = ERelationBehaviour.Hostile;
        relationBehaviourByPersonality[0][EPersonality.Aggressive] = ERelationBehaviour.Hostile;
        relationBehaviourByPersonality[0][EPersonality.Exclusive] = ERelationBehaviour.Hostile;

        // 1
        relationBehaviourByPersonality[1] = new Dictionary<EPersonality, ERelationBehaviour>();
        relationBehaviourByPersonality[1][EPersonality.Inclusive] = ERelationBehaviour.Neutral;
        relationBehaviourByPersonality[1][EPersonality.Gentle] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[1][EPersonality.Rational] = ERelationBehaviour.Hostile;
        relationBehaviourByPersonality[1][EPersonality.Aggressive] = ERelationBehaviour.Hostile;
        relationBehaviourByPersonality[1][EPersonality.Exclusive] = ERelationBehaviour.Hostile;

        // 2
        relationBehaviourByPersonality[2] = new Dictionary<EPersonality, ERelationBehaviour>();
        relationBehaviourByPersonality[2][EPersonality.Inclusive] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[2][EPersonality.Gentle] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[2][EPersonality.Rational] = ERelationBehaviour.Neutral;
        relationBehaviourByPersonality[2][EPersonality.Aggressive] = ERelationBehaviour.Hostile;
        relationBehaviourByPersonality[2][EPersonality.Exclusive] = ERelationBehaviour.Neutral;

        // 3
        relationBehaviourByPersonality[3] = new Dictionary<EPersonality, ERelationBehaviour>();
        relationBehaviourByPersonality[3][EPersonality.Inclusive] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[3][EPersonality.Gentle] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[3][EPersonality.Rational] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[3][EPersonality.Aggressive] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[3][EPersonality.Exclusive] = ERelationBehaviour.Neutral;

        // 4
        relationBehaviourByPersonality[4] = new Dictionary<EPersonality, ERelationBehaviour>();
        // Every personality is friendly at tier 4, which is the tier a faction's own relation of
        // 100 maps to.
        relationBehaviourByPersonality[4][EPersonality.Inclusive] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[4][EPersonality.Gentle] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[4][EPersonality.Rational] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[4][EPersonality.Aggressive] = ERelationBehaviour.Friendly;
        relationBehaviourByPersonality[4][EPersonality.Exclusive] = ERelationBehaviour.Friendly;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
    }

    [Server]
    public void CreateNewRelation(FactionRelationEntity entryRelation)
    {
        Debug.Log("팩션간 초기 관계 설정 시작");

        // Restarting at bit 1 and walking the factions in name order gives each faction the same
        // layer on every run with the same set of factions.
        layer = 1; // 레이어 초기화..

        relationValues.Clear();
        relationValues.Clear();

        // 팩션 초기 관계 설정
        var orderedFactions = FactionDatabase.GetAll().OrderBy(faction => faction.name);
        List<string> checkValues = new List<string>();
        foreach (var faction in orderedFactions)
        {
            var factionLayer = GenerateFactionLayer();
            factionLayers[faction.name] = factionLayer;
            checkValues.Add(faction.name);
        }

        foreach (var meta in entryRelation.metadata)
        {
            int relationValue;
            // Each value lies inside the band that RelationValutToTier maps back to the same tier;
            // for example, -40 gives tier 1 again.
            switch (meta.relation)
            {
                case 0:
                    relationValue = -80;
                    break;
                case 1:
                    relationValue = -40;
                    break;
                case 3:
                    relationValue = 40;
                    break;
                case 4:
                    relationValue = 80;
                    break;
                default:
                    relationValue = 0;
                    break;
            }

            // Only the from-to direction is written. Pairs left unset read as 0, which is tier 2.
            SetRelationValue(meta.from.name, meta.target.name, relationValue);
            // A faction counts as set up once it appears as from in any entry; the remaining names
            // are logged as errors below.
            checkValues.Remove(meta.from.name);
        }
        
        foreach(var leftValue in checkValues)
        {
            Debug.LogError("관계 정립되지 않은 팩션 : " + leftValue);
        }
        Debug.Log("팩션간 초기 관계 설정 완료");
    }

    public long GetAttackableFactionLayer(string faction, EPersonality personality)
    {
        // A side with an empty faction name can damage every layer.
        if (string.IsNullOrEmpty(faction))
        {
            return AllDamagedLayer;
        }

        long layer = NoDamagedLayer;
        // Every database faction is checked, itself included. Its own relation reads 100, which is
        // tier 4 and friendly for every personality, so its own bit is never added.
        foreach (var target in FactionDatabase.GetAll())
        {
            // 일단 데이터 정합성이 맞는 상태라 가정하겠운
            int tier = GetRelationTier(faction, target.name);
            var relation = relationBehaviourByPersonality[tier][personality];
            if (relation == ERelationBehaviour.Hostile)
            {
                // For example, a relation of -50 is tier 1, which is hostile for a Rational
                // faction, so that target's bit joins the mask.
                layer |= FindFactionLayer(target.name);
            }
        }
        // Temporary enemies are added on top, even where the tier would be friendly.
        if(tempDynamicEnemies.TryGetValue(faction, out long tempEnemies))
        {
            layer |= tempEnemies;
        }

        return layer;
    }

    public LocalizedString GetRelationText(int tier)
    {
        return relationTierText[tier];
    }

    public Color GetRelationColor(int tier)
    {
        return relationTierColor[tier];
    }

    public Sprite GetRelationTierIcon(int tier)
    {
        return relationTierIcon[tier];
    }

    /// <summary>
    /// Only the instance-to-target value is used, so the tier can differ by direction.
    /// </summary>
    public int GetRelationTier(string instance, string target)
    {
        var tierValue = RelationValutToTier(GetRelationValue(instance, target));
        return tierValue;
    }

    /// <summary>
    /// The relation is symmetric: each side gains the other's bit. Missing entries start at 0 so
    /// the OR has a value to read, and a name with no layer adds 0.
    /// </summary>
    public void SetTempEnemyRelation(string lhs, string rhs)
    {
        if(!tempDynamicEnemies.ContainsKey(lhs))
        {
            tempDynamicEnemies[lhs] = 0;
        }
        if (!tempDynamicEnemies.ContainsKey(rhs))
        {
            tempDynamicEnemies[rhs] = 0;
        }
        var layerRhs = FindFactionLayer(rhs);
        tempDynamicEnemies[lhs] |= layerRhs;
        var layerLhs = FindFactionLayer(lhs);
        tempDynamicEnemies[rhs] |= layerLhs;
    }

    /// <summary>
    /// Clears only the partner's bit on each side and leaves the entries in place even at 0. Sides
    /// without an entry are skipped.
    /// </summary>
    public void RemoveTempEnemyRelation(string lhs, string rhs)
    {
        if (tempDynamicEnemies.TryGetValue(lhs, out long val))
        {
            tempDynamicEnemies[lhs] = val & ~FindFactionLayer(rhs);
        }
        if (tempDynamicEnemies.TryGetValue(rhs, out val))
        {
            tempDynamicEnemies[rhs] = val & ~FindFactionLayer(lhs);
        }
    }

    public void ResetTempEnemyRelation()
    {
        tempDynamicEnemies.Clear();
    }

    /// <summary>
    /// Checks run in order: empty names use the personality default, equal names are friendly,
    /// temporary enmity comes next, and only then does the tier table decide. The table is read
    /// from lhs's view with lhs's personality.
    /// </summary>
    public ERelationBehaviour GetRelationBehaviour(string lhs, string rhs, EPersonality lhsPersonality)
    {
        if (string.IsNullOrEmpty(lhs) || string.IsNullOrEmpty(rhs))
        {
            return neutralBeheviour[lhsPersonality];
        }

        if (lhs == rhs)
        {
            return ERelationBehaviour.Friendly;
        }

        if(tempDynamicEnemies.TryGetValue(lhs, out long layerMask))
        {
            var rhsL = FindFactionLayer(rhs);
            if ((layerMask & rhsL) != NoDamagedLayer)
            {
                return ERelationBehaviour.Hostile;
            }
        }

        var tier = GetRelationTier(lhs, rhs);
        return relationBehaviourByPersonality[tier][lhsPersonality];
    }

    // 어떤 팩션의 레이어값
    public long FindFactionLayer(string faction)
    {
        if (factionLayers.TryGetValue(faction, out long layer))
        {
            return layer;
        }
        return NoDamagedLayer;
    }

    // 실제 관계 값
    public int GetRelationValue(string instance, string target)
    {
        if (instance == target)
        {
            return 100;
        }

        // A pair with no stored value counts as 0, the middle of tier 2.
        if (relationValues.TryGetValue($@"{instance}/{target}", out int value))
        {
            return value;
        }
        return 0;
    }

    // 인스턴스 관계 설정
    public void SetRelationValue(string instance, string target, int value)
    {
        relationValues[$@"{instance}/{target}"] = value;
    }

    // 팩션 레이어 생성
    int GenerateFactionLayer()
    {
        // Returns the current bit, then shifts the counter for the next faction: 1, then 2, then
        // 4.
        int nowLayer = layer;
        layer <<= 1;

        return nowLayer;
    }

    /// <summary>
    /// Bands are -62 and below for tier 0, -61 to -22 for tier 1, -21 to 21 for tier 2, 22 to 61
    /// for tier 3, and 62 and above for tier 4. For example, 40 gives tier 3.
    /// </summary>
    static int RelationValutToTier(int value)
    {
        if (value < -61) return (0);
        if (value < -21) return (1);
        if (value <= 21) return (2);
        if (value <= 61) return (3);
        return (4);
    }
}
