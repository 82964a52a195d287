/*
 * An abstract Mirror network behaviour for one dungeon floor. On the server, Connect copies a
 * FloorData and generation parameters into synced fields. On a client, Update starts Generate once
 * requestGeneration is set. Generate runs the subclass build, keeps one viewable dialog prop per
 * group using a seeded shuffle, and then builds the map panel and HUD map entries. On the server,
 * Update keeps checking the quest objective count against the event target and updates dungeon
 * environment counters when the target is reached. The AddQuestObjectiveProgress methods raise
 * that count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Random = System.Random;

public abstract class FloorGenerator : NetworkBehaviour
{
    /// <summary>
    /// Each instance adds itself in Awake and removes itself in OnDestroy, so FindByGuid scans only
    /// floors that have not been destroyed.
    /// </summary>
    public static List<FloorGenerator> FloorGenerators = new();

    [SyncVar]
    public string guid = ""; // CreateRoom에서 할당
    public LocalizedString aName = new("Floor_AAA_Name");
    public bool isCalPlayTimeFloor = true;
    /// <summary>
    /// Only read here, through SearchPropById, which returns null for an id that is not present.
    /// </summary>
    protected Dictionary<string, GameObject> searchableProps = new();

    [Header("Children")]
    public List<GameObject> floorRelatedNetworkObjects = new();

    public List<AreaSpawnPointProp> spawnPoints = new();
    public bool hideQuest;

    public abstract Vector2 Size { get; }
    public abstract Vector2 Center { get; }

    [Header("Threat & Event")]
    [SyncVar] public int seed = -1;
    [SyncVar]
    public EFloorThreatType floorThreatType = EFloorThreatType.Unknown;
    /// <summary>
    /// Only Connect sets this, and it is not synced, so on a pure client it stays null and every
    /// quest check here does nothing.
    /// </summary>
    private FloorData data;
    [SyncVar]
    public EFloorMainEventType floorMainEventType = EFloorMainEventType.Unknown;
    
    [SyncVar]
    public string questBoardEventId = "";

    [Header("Possible Hard Battle Types")]
    public string[] possibleHardBattleTypes = new[] { "MORE_HP", "MORE_DMG" };
    [SyncVar]
    public string currentHardBattleMode = "";

    public bool isSafeFloor = false;

    //-- View
    [Header("View")]
    public bool multiplySunlight = true;
    public Color dayLigthColor = Color.gray;

    public Color cameraBackgroundColor = Color.black;
    public List<ScrollLayerData> layerDatas = new();
    
    public bool rain, fog, fireSpark;
    public Color fogColor = Color.white;
    [Range(0f, 1f)]
    public float roomAmount = 0.1f;

    //-- Music
    [Header("Music")]
    public FMODUnity.EventReference bgmSoundEvent;
    public FMODUnity.EventReference ambienceSoundEvent;
    
    [Header("Special")]
    public Vector3 customGlobalCameraOffset = Vector3.zero;
    public UI_Map mapInstance;
    
    [Header("Map")]
    public bool generateMap = true;
    public virtual bool ExplorationActivated
    {
        get
        {
            return false;
        }
    }
    public readonly SyncDictionary<Vector2, bool> revealedAreas = new SyncDictionary<Vector2, bool>();
    
    [Header("HUD Map")]
    private List<HUDMapData> hudMaps = null;

    //-- Camera Boundary
    [Header("Camera Boundary")]
    public bool cameraBoundary = false;
    /// <summary>
    /// The default corners are (9999, 9999) and (-9999, -9999); subclasses override them to give
    /// real limits.
    /// </summary>
    public virtual Vector2 cameraBoundaryUpRight { get { return Vector2.one * 9999.0f; } }
    public virtual Vector2 cameraBoundaryDownLeft { get { return Vector2.one * -9999.0f; } }
    
    public FloorData DataOnServer
    {
        get
        {
            return data;
        }
    }
    
    /// <summary>
    /// Update runs the quest check only on frames where this timer's Update returns true, not every
    /// frame.
    /// </summary>
    private Timer questObjectiveCheckTimer = new Timer(0.5f);
    [Header("Quest")]
    [SyncVar]
    public int currentObjectiveCount = 0;
    [SyncVar]
    public bool isQuestObjectiveCompleted = false;
    /// <summary>
    /// GenerateStart stops Generate from being started twice. GenerateSuccess becomes true only at
    /// the end of Generate, and every quest-progress path requires it.
    /// </summary>
    public bool GenerateStart { get; private set; } = false;
    public bool GenerateSuccess { get; private set; } = false;

    [Header("매지맥")]
    [SyncVar]
    public int luckyType = 0;
    [SyncVar]
    public bool requestGeneration = false;
    
    [SyncVar]
    public int pdType = 0;
    protected virtual void Awake()
    {
        FloorGenerators.Add(this);
    }

    protected virtual void OnDestroy()
    {
        FloorGenerators.Remove(this);
    }

    protected virtual void Update()
    {
        // GenerateStart is set before the coroutine starts, so later frames do not launch a second
        // Generate while the first is still running.
        if (isClient && requestGeneration && !GenerateStart)
        { 
            GenerateStart = true;
            StartCoroutine(Generate());
        }

        if (isServer)
        {
            // 퀘스트 이벤트 목표 체크
            if (questObjectiveCheckTimer.Update(Time.deltaTime))
            {
                // isQuestObjectiveCompleted makes completion fire at most once; data is non-null
                // only on the server after Connect.
                if (!isQuestObjectiveCompleted && GenerateSuccess && data != null && data.questBoardEventId != "")
                {
                    // A stage of any other type casts to null and is skipped.
                    var stage = DungeonManager.Instance.FindStage(data.stageName) as StageEntity_GrasslandTown;
                    if (stage != null)
                    {
                        // The `e &&` test uses Unity's object truthiness to skip null or destroyed
                        // event entries.
                        var questBoardEvent = stage.nodeEvents.FirstOrDefault(e => e && e.id == data.questBoardEventId);
                        if (questBoardEvent != null && currentObjectiveCount >= questBoardEvent.targetObjectiveCount)
                        {
                            isQuestObjectiveCompleted = true;
                            Debug.Log("QuestObjectiveCompleted : " + data.questBoardEventId);

                            if (!string.IsNullOrEmpty(stage.rebuildEnvironmentKey))
                            {
                                string rebuildEnvironmentKey = stage.rebuildEnvironmentKey;
                                // A missing key counts as 0. For example, a stored 2 becomes 3 and
                                // is written back.
                                int curClearedEvent = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault(rebuildEnvironmentKey, 0);

                                int clearedEvent = curClearedEvent + 1;
                                DungeonManager.Instance.dungeonEnvironment[rebuildEnvironmentKey] = clearedEvent;
                                Debug.Log($"{rebuildEnvironmentKey} increased to {curClearedEvent + 1}");

                                // EventCountToClear가 지정되어있지 않다면 환경 완료 처리 하지 않음
                                if (!string.IsNullOrEmpty(stage.rebuildCompleteEnvironmentKey) && stage.eventCountToClear > 0 && clearedEvent >= stage.eventCountToClear)
                                {
                                    string rebuildCompleteEnvironmentKey = stage.rebuildCompleteEnvironmentKey;
                                    DungeonManager.Instance.dungeonEnvironment[rebuildCompleteEnvironmentKey] = 1;
                                    Debug.Log($"{rebuildCompleteEnvironmentKey}(Rebuild Completed) set to 1");
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    protected virtual void OnDrawGizmos()
    {
        
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        // When the client stops, it removes its map panel entry and HUD rooms so they do not
        // outlive the floor.
        DestroyMapUI();
        DestroyHUDMapUI();
    }

    [Server]
    public void AddQuestObjectiveProgress_BattleZoneClear()
    {
        // 퀘스트 이벤트 목표 갱신
        if (!isQuestObjectiveCompleted && GenerateSuccess && data != null && data.questBoardEventId != "")
        {
            var stage = DungeonManager.Instance.FindStage(data.stageName) as StageEntity_GrasslandTown;
            if (stage != null)
            {
                var questBoardEvent = stage.nodeEvents.FirstOrDefault(e => e && e.id == data.questBoardEventId);
                if (questBoardEvent != null && questBoardEvent.eventObjectiveType == GrasslandTownEventEntity.EEventObjectiveType.BattleZoneClear)
                {
                    currentObjectiveCount = currentObjectiveCount + 1;
                    Debug.Log("AddQuestObjectiveProgress_BattleZoneClear : " + currentObjectiveCount);
                }
            }
        }
    }


    [Server]
    public void AddQuestObjectiveProgress_GatherQuestProp()
    {
        // 퀘스트 이벤트 목표 갱신
        if (!isQuestObjectiveCompleted && GenerateSuccess && data != null && data.questBoardEventId != "")
        {
            var stage = DungeonManager.Instance.FindStage(data.stageName) as StageEntity_GrasslandTown;
            if (stage != null)
            {
                var questBoardEvent = stage.nodeEvents.FirstOrDefault(e => e && e.id == data.questBoardEventId);
                if (questBoardEvent != null &&
                    questBoardEvent.eventObjectiveType == GrasslandTownEventEntity.EEventObjectiveType.GatherQuestProp)
                {
                    currentObjectiveCount = currentObjectiveCount + 1;
                }
            }
        }
    }
    
    public GameObject SearchPropById(string id)
    {
        if (searchableProps.TryGetValue(id, out var obj))
        {
            return obj;
        }

        return null;
    }


    public virtual GameObject GetFloorNodePrefab(int randomSeed)
    {
        return null;
    }
    
    /// <summary>
    /// A linear scan that returns the first live floor whose guid matches, or null when none does.
    /// </summary>
    public static FloorGenerator FindByGuid(string guid)
    {
        foreach (var item in FloorGenerators)
        {
            if (item && item.guid == guid)
                return item;
        }

        return null;
    }
    
    public AreaSpawnPointProp FindSpawnPoint(string spawnPointId)
    {
        // List.Find returns null when no spawn point has this id.
        return spawnPoints.Find(point => point.SpawnPointId == spawnPointId);
    }

    [Server]
    public void Connect(FloorData data, int seed, int luckyType, int pdType)
    {
        this.data = data;

        guid = data.guid;
        floorMainEventType = data.mainEventType;
        floorThreatType = data.threatType;
        questBoardEventId = data.questBoardEventId;
        this.seed = seed;
        this.luckyType = luckyType;
        this.pdType = pdType;
        if (luckyType > 0)
        {
            Debug.Log("Lucky 방 생성 :" + luckyType.ToString());
        }

        currentHardBattleMode = data.disturbance;
    }

    public IEnumerator Generate()
    {
        yield return new WaitForSeconds(0.2f);
        
        // Dialog props and maps are handled only after the subclass build finishes.
        yield return GenerateInner();

        yield return null;

        // The same seed gives the same sequence from System.Random, which keeps dialog prop
        // choices consistent across clients.
        var random = new Random(seed);

        // In each group, props that fail CanBeViewed are hidden. For groups other than NoneGroup,
        // the viewable props are shuffled and only the first stays active. For example, three
        // viewable props leave one active and two hidden. An empty group is skipped.
        foreach (var dialogGroup in DialogProp.dialogPropGroup)
        {
            if (dialogGroup.Value.Count > 0)
            {
                List<DialogProp> availableProps = new();
                
                // 반드시 클라이언트에서 DialogProp.CanBeViewed로 보여져야함
                foreach (var prop in dialogGroup.Value)
                {
                    if (prop.CanBeViewed())
                    {
                        availableProps.Add(prop);
                    }
                    else
                    {
                        prop.gameObject.SetActive(false);
                    }
                }
                
                // NoneGroup 으로 지정된경우 셔플하지 않음.
                if (dialogGroup.Key != DialogProp.NoneGroup)
                {
                    availableProps.Shuffle(random);
                    // Starting at index 1 leaves the first shuffled prop active.
                    for (int i = 1; i < availableProps.Count; ++i)
                    {
                        availableProps[i].gameObject.SetActive(false);
                    }
                }
            }
        }
        
        CreateMapUI();
        
        yield return null;
        
        // The base CreateHUDMapUI returns null, so floors that do not override it get no HUD
        // rooms. The result is copied into hudMaps so DestroyHUDMapUI can remove the same entries
        // later.
        if (CreateHUDMapUI() != null)
        {
            hudMaps = new List<HUDMapData>(CreateHUDMapUI());
            if (UIManager.Instance)
            {
                UI_HUDMapViewer hudMapViewer = UIManager.Instance.GetElement<UI_HUDMapViewer>();
                if (hudMapViewer)
                {
                    hudMapViewer.AddRoom(hudMaps);
                }
            }
        }
        // Set last, so quest progress is only counted once the whole generation has run.
        GenerateSuccess = true;
    }
    
    public void CreateMapUI()
    {
        // With generateMap off, mapInstance stays null and DestroyMapUI has nothing to remove.
        if (!generateMap) return;

        if (UIManager.Instance)
        {
            UI_MapPanel mapPanel = UIManager.Instance.GetElement<UI_MapPanel>();
            if (mapPanel)
            {
                // The map object is named after this floor and registered with the panel under
                // guid. It is placed at the panel origin before the subclass draws into it.
                GameObject go = new GameObject("Map : " + this.name, typeof(RectTransform));
                mapInstance = go.AddComponent<UI_Map>();
            
                mapPanel.AddMap(guid, mapInstance);
            
                mapInstance.rectTransform.anchoredPosition = Vector2.zero;
                GenerateMapUIInner(mapInstance);
            }
        }
    }
    
    public void DestroyMapUI()
    {
        // Clearing the reference after Destroy makes a second call a no-op.
        if (mapInstance)
        {
            Destroy(mapInstance.gameObject);
            mapInstance = null;
        }
    }

    /// <summary>
    /// The subclass build step, which Generate waits on before it touches dialog props and maps.
    /// </summary>
    protected abstract IEnumerator GenerateInner();
    protected virtual void GenerateMapUIInner(UI_Map mapTransform)
    { }
    
    public virtual IEnumerable<HUDMapData> CreateHUDMapUI() { return null; }
    public void DestroyHUDMapUI()
    {
        // Removes exactly the list that was passed to AddRoom and then drops it, so repeated
        // calls, such as OnStopClient after a manual destroy, do nothing.
        if(hudMaps != null)
        {
            if (UIManager.Instance)
            {
                UI_HUDMapViewer hudMapViewer = UIManager.Instance.GetElement<UI_HUDMapViewer>();
                if (hudMapViewer)
                {
                    hudMapViewer.RemoveRoom(hudMaps);
                }
            }
            hudMaps.Clear();
            hudMaps = null;
        }
    }
    
}
