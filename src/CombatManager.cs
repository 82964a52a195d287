/*
 * Holds scene-wide combat state behind one static Instance: live-creature registries (a flat list
 * plus per-faction lists), element colors, layer indices and masks, prefabs, and the
 * costume-unlock checkers of the current player. Awake claims the singleton and fills the static
 * layer values, so those statics are only valid after the first instance wakes; Start then fills
 * element colors from keyword entries. Callers keep the registries current through AddCreature,
 * RemoveCreature and the faction methods, which raise events for listeners. SetCurrentPlayer
 * spawns unlock checkers that Update polls while a player is set, and ClearCurrentPlayer destroys
 * them.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using System;

public class CombatManager : MonoBehaviour
{
    
    /// <summary>
    /// Set by the first Awake and cleared by that instance's OnDestroy; later copies destroy
    /// themselves, so Instance is null until a CombatManager has woken.
    /// </summary>
    public static CombatManager Instance { get; private set; }

    [Header("Weapon Type Names")]
    public LocalizedString[] weaponTypeNames = new LocalizedString[0];

    [Header("Item Levels")]
    public ItemLevelData[]                              itemLevelData = new ItemLevelData[0];

    [Serializable]
    public class ItemLevelData
    {
        public Sprite[]        sprite;
    }

    private bool isInitialized = false;

    [Header("Combat")]
    public Dictionary<EDamageElementalType, Color>      elementalColors = new Dictionary<EDamageElementalType, Color>();

    [Header("Combat")]
    private Dictionary<string, List<UnitAvatar>>    creaturesByFaction = new Dictionary<string, List<UnitAvatar>>();
    private List<UnitAvatar>                        allCreatures = new List<UnitAvatar>();

    /// <summary>
    /// Exposes the live list itself rather than a copy, so callers see later additions and removals
    /// and can change it directly.
    /// </summary>
    public List<UnitAvatar>                         AllCreatures => allCreatures;
    public event Action<UnitAvatar>                 OnAddedCreature;
    public event Action<UnitAvatar>                 OnRemovedCreature;

    public delegate void UnitCombatAction(UnitAvatar unit, DamageInstance damage);
    public event UnitCombatAction                   OnCreatureApplyDamage;

    public UI_UnitHPBar                             unitHpBarPrefab;
    public UI_UnitHPBar                             minibossHpBarPrefab;
    public UI_PropHPBar                             propHpBarPrefab;

    public GameObject                               destinyQuestAcceptMarkerPrefab;

    [Header("Flame Ground")]
    public GameObject                               elementalGroundFireFxPrefab;
    public GameObject                               elementalGroundFireFadeFxPrefab;

    [Header("Snare")]
    public GameObject                               snarePrefab;

    [Header("Buff Stack UI")]
    public GameObject                               buffStackUIPrefab;

    [Header("Hard Battle")]
    public HardBattleData[]                         hardBattleData = new HardBattleData[0];

    public GameObject                               darkCloudPrefab;

    public GameObject                               elementalPrefabDarkCloud;
    public GameObject                               elementalPrefabFlameGround;
    public GameObject                               elementalPrefabFlameSword;

    [Header("Status Description")]
    public LocalizedString statCategoryAddedText = new LocalizedString("UI_StatsCategoryAdded");
    public LocalizedString darkCloudCategoryText = new LocalizedString("UI_StatsCategory_DarkCloud");
    public LocalizedString flameGroundCategoryText = new LocalizedString("UI_StatsCategory_FlameGround");
    public LocalizedString flameSwordCategoryText = new LocalizedString("UI_StatsCategory_FlameSword");

    [Header("Super Armor")]
    public GameObject                               superArmorFxPrefab;
    public GameObject                               parryFxPrefab;
    [Header("Super Armor")]
    public LocalizedString[]                        damageIdCategoryText = new LocalizedString[] { new LocalizedString("DamageId_Category_Unknown") };

    [Header("Behaviour Outline Materials")]
    public Color                                    friendlyBehaviourColor;
    public Color                                    hostileBehaviourColor;
    public Color                                    neutralBehaviourColor;

    [Header("Shield Outline Materials")]
    public Material                                 shieldMaterial;

    [Header("Party Member FX")]
    public Material                                 spriteLitMaterial;

    public  CharacterDebuff                         burnDebuffPrefab;
    public  CharacterDebuff                         frostbiteDebuffPrefab;
    public  CharacterDebuff                         electricDebuffPrefab;

    /// <summary>
    /// Counts nested peace requests instead of holding a flag: setting PeaceMode true twice and
    /// false once leaves the count at 1, so PeaceMode still reads true. Each false has to pair with
    /// an earlier true, or the count goes below zero and more trues are needed to reach peace
    /// again.
    /// </summary>
    int                                             peaceMode = 0;
    public bool PeaceMode
    {
        get => peaceMode > 0;
        set
        {
            if (value) peaceMode++;
            else peaceMode--;
        }
    }

    public PlayerAvatar                             CurrentPlayer { get; private set; }
    #region [Unlock Costume]

    [Header("Unlock Costume")]
    public List<CostumeUnlockEntity>                unlockables = new List<CostumeUnlockEntity>();

    /// <summary>
    /// Paces how often Update asks each unlock checker to re-check its condition.
    /// </summary>
    Timer                                           unlockCostumeIntervalCheckingTimer = new Timer(2.0f);

    #endregion

    #region [Layers]
    
    public  static int      DefaultLayer { get; private set; }
    public  static int      TileLayer { get; private set; }
    public  static int      TileLayerMask { get; private set; }
    public  static int      CliffLayerMask { get; private set; }
    public  static int      BlockableLayer { get; private set; }
    public  static int      BlockableLayerMask { get; private set; }
    public  static int      PitLayerMask { get; private set; }
    public  static int      PitWaterLayer { get; private set; }
    public  static int      BlockCharacterLayerMask { get; private set; }
    public  static int      OnewayTileLayerMask { get; private set; }

    public  static int      ClickableLayerMask { get; private set; }

    public static  int      TopdownWorldLayer { get; private set; }
    public static  int      TopdownHiddenLayer { get; private set; }
    public static  int      TopdownCorpseLayer { get; private set; }
    /// <summary>
    /// Builds the single-bit mask from the layer index, for example layer 9 gives 1 &lt;&lt; 9 =
    /// 512.
    /// </summary>
    public static  int      TopdownCorpseLayerMask => 1 << TopdownCorpseLayer;

    public static  int      Topdown1FLayer { get; private set; }
    public static  int      Topdown1FLayerMask => 1 << Topdown1FLayer;

    public static  int      Topdown1HalfFLayer { get; private set; }
    public static  int      Topdown2FLayer { get; private set; }
    public static  int      Topdown2HalfFLayer { get; private set; }
    public static  int      Topdown3FLayer { get; private set; }

    public static  int      PropsLayer { get; private set; }

    public string creatureGroup = "Creature";
    public string PropTag = "Prop";
    #endregion
   
    /// <summary>
    /// Picks the row for an item whose level tops out at maxLevel (maxLevel 3 reads itemLevelData
    /// index 2), then that row's sprite for currentLevel, both through the Clamp access type;
    /// maxLevel zero or below yields null without touching the array.
    /// </summary>
    public Sprite GetItemLevelMiniSprite(int maxLevel, int currentLevel)
    {
        if (maxLevel <= 0)
            return null;

        var levels = itemLevelData.SafeRandomAccess(maxLevel - 1, ArrayExtensions.ERandomAccessType.Clamp);

        return levels.sprite.SafeRandomAccess(currentLevel, ArrayExtensions.ERandomAccessType.Clamp);
    }
    private void Awake()
    {
        // A second CombatManager removes its whole GameObject and leaves isInitialized false, so
        // its OnDestroy does not clear the surviving Instance.
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        isInitialized = true;

        // NameToLayer returns a layer index while GetMask returns a bit mask with one bit per
        // named layer; the Layer properties hold indices and the Mask ones hold masks, except
        // TopdownWorldLayer, which holds the mask of the five floor layers that IsCollideable
        // tests.
        DefaultLayer = LayerMask.NameToLayer("Default");
        TileLayer = LayerMask.NameToLayer("Tile");
        TileLayerMask = LayerMask.GetMask("Tile");
        CliffLayerMask = LayerMask.GetMask("Cliff");
        BlockableLayer = LayerMask.NameToLayer("Blockable");
        BlockableLayerMask = LayerMask.GetMask("Blockable");
        PitLayerMask = LayerMask.GetMask("Pit", "Pit_Water");
        PitWaterLayer = LayerMask.NameToLayer("Pit_Water");
        OnewayTileLayerMask = LayerMask.GetMask("OnewayTile");
        BlockCharacterLayerMask = LayerMask.GetMask("Tile", "Cliff", "Pit", "Pit_Water");
        ClickableLayerMask = LayerMask.GetMask("Clickable");
        TopdownWorldLayer = LayerMask.GetMask("TopdownWorld_1F", "TopdownWorld_1.5F", "TopdownWorld_2F", "TopdownWorld_2.5F", "TopdownWorld_3F");
        TopdownHiddenLayer = LayerMask.NameToLayer("TopdownWorld_Hidden");
        TopdownCorpseLayer = LayerMask.NameToLayer("TopdownWorld_Corpse");
        Topdown1FLayer = LayerMask.NameToLayer("TopdownWorld_1F");
        Topdown1HalfFLayer = LayerMask.NameToLayer("TopdownWorld_1.5F");
        Topdown2FLayer = LayerMask.NameToLayer("TopdownWorld_2F");
        Topdown2HalfFLayer = LayerMask.NameToLayer("TopdownWorld_2.5F");
        Topdown3FLayer = LayerMask.NameToLayer("TopdownWorld_3F");
    }
    private void Start()
    {
        // Physical is fixed white; other elements take the text color of their keyword entry, and
        // an element whose keyword is not found gets no entry, so GetElementalDamageColor falls
        // back to white for it.
        elementalColors[EDamageElementalType.Physical] = Color.white;

        {
            var keyword = KeywordDatabase.GetEntity("FireDamage");
            if (keyword)    elementalColors[EDamageElementalType.Fire] = keyword.textColor;
        }
        {
            var keyword = KeywordDatabase.GetEntity("IceDamage");
            if (keyword)    elementalColors[EDamageElementalType.Ice] = keyword.textColor;
        }
        {
            var keyword = KeywordDatabase.GetEntity("LightningDamage");
            if (keyword)    elementalColors[EDamageElementalType.Lightning] = keyword.textColor;
        }
    }

    private void OnDestroy()
    {
        // Only the instance that claimed the singleton clears the shared creature list and the
        // static Instance.
        if (isInitialized)
        {
            Instance.allCreatures.Clear(); // Memory Leak 방지
            Instance = null;
        }
    }

    private void Update()
    {
        // Unlock checks run only while a player is set and only on ticks where the interval timer
        // reports true; destroyed checkers fail the Unity null test and are skipped.
        if (CurrentPlayer && unlockCostumeIntervalCheckingTimer.Update(Time.deltaTime))
        {
            foreach (var e in unlockables)
            {
                if (e) e.UpdateCheck();
            }
        }
    }
    public Color GetElementalDamageColor(EDamageElementalType elemental)
    {
        if (elementalColors.TryGetValue(elemental, out Color color))
            return color;

        return Color.white;
    }

    public bool CheckAttackWarningVisible(UnitAvatar avatar)
    {
        // Reads CurrentPlayer.faction, so CurrentPlayer must be set; passes EDamageFromType.None
        // when asking the avatar for its hostile layers.
        return ContainsAttackableFaction(avatar.GetHostileFactionLayers(EDamageFromType.None), CurrentPlayer.faction);
    }

    public bool CheckAttackWarningVisible(long hostileLayers)
    {
        return ContainsAttackableFaction(hostileLayers, CurrentPlayer.faction);
    }

    public static bool ContainsAttackableFaction(long attackableLayers, string faction)
    {
        // True when the faction's layer bits overlap the attackable set: attackable 0b0110 with a
        // faction layer of 0b0100 gives 0b0100, which is nonzero, so the result is true.
        return (attackableLayers & RuntimeFactionManager.Instance.FindFactionLayer(faction)) != 0;
    }

    public bool IsTile(GameObject obj)
    {
        // Turns the object's layer index into its bit and tests it against the Tile mask: layer 8
        // becomes 256, which matches only if Tile is layer 8.
        return (TileLayerMask & (1 << obj.layer)) != 0;
    }

    public bool IsCollideable(GameObject obj)
    {
        return (TopdownWorldLayer & (1 << obj.layer)) != 0;
    }

    public List<UnitAvatar> GetAllCreatureInFaction(string faction)
    {
        // Uses the dictionary indexer, so a faction that never went through
        // RegisterCreatureToFaction or RemoveCreatureFromFaction throws KeyNotFoundException
        // rather than returning an empty list.
        return creaturesByFaction[faction];
    }

    public void AddCreature(UnitAvatar creature)
    {
        // No duplicate check: adding the same creature twice lists it twice, and RemoveCreature
        // removes one entry per call.
        allCreatures.Add(creature);
        OnAddedCreature?.Invoke(creature);
    }

    public void RemoveCreature(UnitAvatar creature)
    {
        // The event fires before removal, so handlers still find the creature in AllCreatures.
        OnRemovedCreature?.Invoke(creature);
        allCreatures.Remove(creature);
    }

    public void SendCreatureApplyDamage(UnitAvatar unit, DamageInstance damage)
    {
        OnCreatureApplyDamage?.Invoke(unit, damage);
    }

    public void RegisterCreatureToFaction(UnitAvatar creature)
    {
        // Creates the faction's list on first use and skips a creature already in it, so repeated
        // registration leaves a single entry.
        if (!creaturesByFaction.ContainsKey(creature.faction))
        {
            creaturesByFaction.Add(creature.faction, new List<UnitAvatar>());
        }

        if (!creaturesByFaction[creature.faction].Contains(creature))
        {
            creaturesByFaction[creature.faction].Add(creature);
        }
    }

    public void RemoveCreatureFromFaction(UnitAvatar creature)
    {
        // An unknown faction gets an empty list here too, so a later GetAllCreatureInFaction on it
        // returns empty instead of throwing. The creature's current faction is read, so a creature
        // whose faction changed since registration stays in its old list.
        if (!creaturesByFaction.ContainsKey(creature.faction))
        {
            creaturesByFaction.Add(creature.faction, new List<UnitAvatar>());
        }

        if (creaturesByFaction[creature.faction].Contains(creature))
        {
            creaturesByFaction[creature.faction].Remove(creature);
        }
    }

    public void SetCurrentPlayer(PlayerAvatar player)
    {
        CurrentPlayer = player;

        // Costumes whose saved flag is set are unlocked at once; every other unlock entity is
        // cloned, pointed at the player's PlayerSpawner and kept for polling. These clones are
        // only destroyed by ClearCurrentPlayer.
        foreach (var entity in CostumeDatabase.GetAllUnlockEntities())
        {
            if (SaveManager.Current.GetBool($"Costume_Unlocked_{entity.unlockCostume.id}", false))
            {
                CostumeDatabase.UnlockCostume(entity.unlockCostume.id);
            }
            else
            {
                var o = Instantiate(entity);
                o.SetTarget(CurrentPlayer.GetComponent<PlayerSpawner>());
                unlockables.Add(o);
            }
        }
    }
    public void ClearCurrentPlayer()
    {
        // Each live checker is detached from its target before being destroyed; entries already
        // destroyed fail the Unity null test, and the list is emptied afterwards.
        foreach (var unlock in unlockables)
        {
            if (unlock)
            {
                unlock.ClearTarget();
                Destroy(unlock);
            }
        }

        unlockables.Clear();

        CurrentPlayer = null;
    }

    public void ResetSession()
    {
        // Forwards the session reset to each live checker while keeping the checkers and the
        // current player.
        foreach (var unlock in unlockables)
        {
            if (unlock)
            {
                unlock.ResetSession();
            }
        }
    }

    public HardBattleData FindHardBattleData(string id)
    {
        // Linear search that returns the first entry with a matching id, or null when none
        // matches.
        foreach (var d in this.hardBattleData)
        {
            if (d.id == id)
                return d;
        }
        return null;
    }
}
