/*
 * Sets up a hand-built floor whose bounds are the rectangle from bottomLeft to topRight, relative
 * to the transform. GenerateInner first wires up the props already placed in the scene: it assigns
 * random IDs, registers spawn points and searchable props, and spawns rewards. On the server only,
 * it also fills battle zones and enemy spawners with monster data and stage bonuses. After a
 * yielded frame, it samples the tile layer once per unit cell to build a walkable grid and, if
 * generateHUDMap is set, paints it into a HUD map texture. Textures it creates are kept in
 * managedTextures and destroyed in OnDestroy. GenerateMapUIInner moves a prebuilt map
 * RectTransform into the map UI and places the teleport icons on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Febucci.UI;
using Mirror;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

public class FullyDesignedFloorGenerator : FloorGenerator
{
    [Header("Map")] 
    public RectTransform mapObject;
    public GameObject mapDefaultSelectable;
    public Vector2 mapOffset;

    /// <summary>
    /// Scanned in list order, and each IRandomID component consumes one rng.Next(), so reordering
    /// or adding props changes the IDs produced for a given seed.
    /// </summary>
    [Header("Props")] 
    public List<GameObject> props = new();

    [Header("Size")]
    public Vector2 bottomLeft = new Vector2(-10f, -10f);
    public Vector2 topRight = new Vector2(10f, 10f);

    public float mapScale = 3;
    
    /// <summary>
    /// Each entry's icon is positioned from its teleport point when the map UI is built.
    /// </summary>
    public List<MapTeleportConnection> mapTeleportConnections = new();
    [Serializable]
    public class MapTeleportConnection
    {
        public UI_ClickToTeleport icon;
        public TeleportPoint point;
    }

    /// <summary>
    /// Textures owned by this generator; OnDestroy destroys them, because Unity does not free
    /// Texture2D objects on its own.
    /// </summary>
    public List<Texture2D> managedTextures = new();

    [Header("HUD Map")]
    public bool generateHUDMap = false;
    /// <summary>
    /// Filled by GenerateInner only when generateHUDMap is true and returned by CreateHUDMapUI.
    /// </summary>
    private List<HUDMapData> hudMap = new();

    public override Vector2 Size => topRight - bottomLeft;

    /// <summary>
    /// In local space, without transform.position; with the default bounds it is (0, 0).
    /// </summary>
    public override Vector2 Center => (topRight + bottomLeft) / 2;
    public override Vector2 cameraBoundaryDownLeft => bottomLeft;
    public override Vector2 cameraBoundaryUpRight => topRight;

    [Header("Node")] 
    public GameObject floorNodePrefab;

    [Header("Spawn")]
    public string[] mainEnemyFactions = Array.Empty<string>();
    /// <summary>
    /// On the server this is replaced by the stage's generated pool when the floor and its stage
    /// are found; otherwise the inspector value is used.
    /// </summary>
    public MonsterSpawnPhases[] monsterSpawnPool = Array.Empty<MonsterSpawnPhases>();

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The truthiness check skips textures that were already destroyed elsewhere, using Unity's
        // overloaded null test.
        foreach (var item in managedTextures)
        {
            if (item)
                Destroy(item);
        }
        managedTextures.Clear();
    }

    /// <summary>
    /// Draws the four edges of the bounds rectangle, shifted by the transform's position.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        var a = new Vector3(bottomLeft.x, bottomLeft.y) + transform.position;
        var b = new Vector3(bottomLeft.x, topRight.y) + transform.position;
        Gizmos.DrawLine(a, b);

        var c = new Vector3(topRight.x, bottomLeft.y) + transform.position;
        var d = new Vector3(topRight.x, topRight.y) + transform.position;
        Gizmos.DrawLine(c, d);

        var e = new Vector3(bottomLeft.x, topRight.y) + transform.position;
        var f = new Vector3(topRight.x, topRight.y) + transform.position;
        Gizmos.DrawLine(e, f);

        var g = new Vector3(bottomLeft.x, bottomLeft.y) + transform.position;
        var h = new Vector3(topRight.x, bottomLeft.y) + transform.position;
        Gizmos.DrawLine(g, h);
    }

    protected override IEnumerator GenerateInner()
    {
        // The cast truncates, so a width of 20.7 gives 20 cells; each cell is one world unit.
        var worldSizeI = new Vector2Int((int)(topRight.x - bottomLeft.x), (int)(topRight.y - bottomLeft.y));
        
        // One pixel per cell, with point filtering so cells stay sharp instead of blurring
        // together.
        var hudMapTexture = new Texture2D(worldSizeI.x, worldSizeI.y, TextureFormat.RGBA32, false, false);
        hudMapTexture.filterMode = FilterMode.Point;
        
        // Both generators share the seed but are drawn from separately, so reward rolls on rng2 do
        // not shift when the number of IRandomID draws or battle zone picks on rng changes.
        var rng = new System.Random(seed);
        var rng2 = new System.Random(seed);
        
        foreach (var i in props)
        {
            foreach (var j in i.GetComponents<IRandomID>())
                j.SetRandomID(rng.Next());
            if (i.TryGetComponent(out AreaSpawnPointProp spawnPoint))
            {
                spawnPoints.Add(spawnPoint);
            }

            if (i.TryGetComponent(out PropIdentification identification))
            {
                // A later prop with the same id overwrites an earlier one.
                searchableProps[identification.id] = identification.gameObject;
            }

            if (i.TryGetComponent(out NodeBasedRewardSpawner rewardSpawner))
            {
                rewardSpawner.SpawnReward(this, rng2);
            }

            if (i.TryGetComponent(out IFloorProp iFloorProp))
            {
                iFloorProp.SetFloorGeneratorServer(this);
            }
        }

        // Monster data is assigned only on the server; clients skip straight to the grid scan.
        if (isServer)
        {
            int expBonus = 0;
            var hpBonus = 0f;
            var atkBonus = 0f;
            var defBonus = 0;
            // If this floor's guid is not in generatedFloors, every bonus stays zero and
            // monsterSpawnPool keeps its inspector value.
            if (DungeonManager.Instance.generatedFloors.TryGetValue(guid, out var data))
            {
                // Extra difficulty from player count: 1 player adds 0, 2–3 add 1, and 4 or more
                // add 2.
                var difficultyAdd = 0;
                if (PlayerSpawner.MultiplayerList.Count > 3)
                    difficultyAdd += 2;
                else if (PlayerSpawner.MultiplayerList.Count > 1)
                    difficultyAdd += 1;

                var stage = DungeonManager.Instance.FindStage(data.stageName);
                if (stage)
                {
                    expBonus = stage.additionalEXP;
                    hpBonus = stage.additionalHP;
                    atkBonus = stage.additionalATK;
                    var hardModeDef = DungeonManager.Instance.GetHardModeDefense(stage.name);
                    defBonus = stage.additionalDEF + hardModeDef;
                    // Example: floor difficulty 2 with 3 players gives 3, or 4 in DIFFICULTY_UP
                    // mode.
                    if (currentHardBattleMode == "DIFFICULTY_UP")
                    {
                        monsterSpawnPool = stage.GenerateMonsterSpawnData(data.difficulty + difficultyAdd + 1, mainEnemyFactions);
                    }
                    else
                    {
                        monsterSpawnPool = stage.GenerateMonsterSpawnData(data.difficulty + difficultyAdd, mainEnemyFactions);
                    }
                }
            }

            var proliferate = 0;
            // Defaults to 0 when there is no DungeonManager or no PROLIFERATE entry.
            if (DungeonManager.Instance)
                proliferate = DungeonManager.Instance.hardModeEnvironment.GetValueOrDefault("PROLIFERATE", 0);
            foreach (var i in props)
            {
                if (i.TryGetComponent<BattleZone>(out var battleZone))
                {
                    List<MonsterSpawnPhases> phaseData = new();
                    // Each phase of a battle zone gets its own random pick from the pool, drawn
                    // from rng, scaled by player count and proliferate.
                    for (int j = 0; j < battleZone.phaseCount; j++)
                    {
                        phaseData.Add(monsterSpawnPool.GetRandom(rng).GeneratePhaseData(PlayerSpawner.MultiplayerList.Count, proliferate));
                    }
                    battleZone.SetSpawnData(this, phaseData, currentHardBattleMode, expBonus, hpBonus, atkBonus, defBonus);
                }

                if (i.TryGetComponent<CommonEnemySpawner>(out var enemySpawner))
                {
                    enemySpawner.SetStage(expBonus, hpBonus, atkBonus, defBonus);
                }
                
            }
        }

        // Yields one frame between prop setup and the tile scan.
        yield return null;

        // walkable[x][y] is 1 where a tile collider covers the cell centre and 0 otherwise.
        var walkable = new int[worldSizeI.x][];
        for (int i = 0; i < worldSizeI.x; i++)
        {
            walkable[i] = new int[worldSizeI.y];
        }

        for (int x = 0; x < worldSizeI.x; x++)
        {
            for (int y = 0; y < worldSizeI.y; y++)
            {
                // Samples the centre of each cell: with default bounds and the transform at the
                // origin, cell (0, 0) is tested at (-9.5, -9.5).
                var position = (Vector2)transform.position + bottomLeft + new Vector2(x + 0.5f, y + 0.5f);
                var col = Physics2D.OverlapPoint(position, CombatManager.TileLayerMask);
                if (col)
                    walkable[x][y] = 1;
                else
                {
                    walkable[x][y] = 0;
                    // Non-walkable cells are painted a translucent dark blue; walkable pixels are
                    // painted only in the HUD pass below.
                    hudMapTexture.SetPixel(x, y, new Color(0.1f, 0.1f, 0.25f, 0.6f));
                }
            }
        }

        if (generateHUDMap)
        {
    
            // A walkable cell with any non-walkable neighbour among its 8 becomes a white edge
            // pixel, and the rest become clear; neighbours outside the grid are ignored, so the
            // rectangle border alone does not create an edge.
            for (int x = 0; x < worldSizeI.x; x++)
            {
                for (int y = 0; y < worldSizeI.y; y++)
                {
                    if (walkable[x][y] == 1)
                    {
                        var edge = false;
                        for (int z = -1; z <= 1; z++)
                        {
                            for (int w = -1; w <= 1; w++)
                            {
                                if (z == 0 && w == 0) continue;
                                if (x + z >= 0 && x + z < worldSizeI.x && y + w >= 0 && y + w < worldSizeI.y)
                                    if (walkable[x + z][y + w] != 1)
                                    {
                                        edge = true;
                                        break;
                                    }
                            }

                            // Leaves the outer neighbour loop too, once one non-walkable neighbour
                            // is found.
                            if (edge) break;
                        }

                        if (edge)
                            hudMapTexture.SetPixel(x, y, Color.white);
                        else
                            hudMapTexture.SetPixel(x, y, Color.clear);
                    }
                }
            }
            
            // Uploads all SetPixel changes to the GPU; no pixel change shows before this call.
            hudMapTexture.Apply();
        
            managedTextures.Add(hudMapTexture);
        
            // Bounds are converted to world coordinates so the HUD can place the texture.
            var hudMapData = new HUDMapData()
            {
                name = name,
                bottomLeft = (Vector2)transform.position + bottomLeft,
                topRight = (Vector2)transform.position + topRight,
                sprite = hudMapTexture
            };
            hudMap.Add(hudMapData);
        }
    }

    public override IEnumerable<HUDMapData> CreateHUDMapUI()
    {
        // Returns null, not an empty sequence, when HUD maps are disabled.
        if (generateHUDMap)
            return hudMap;
        else
            return null;
    }

    protected override void GenerateMapUIInner(UI_Map mapTransform)
    {
        base.GenerateMapUIInner(mapTransform);
        // Hides the player cursor, reparents the map without keeping its world position, and sizes
        // the map rect to the object's scaled size: for example, 400 x 300 at scale 0.5 gives 200
        // x 150.
        if (mapObject)
        {
            mapTransform.showPlayerCursor = false;
            mapObject.SetParent(mapTransform.contentsChild, false);
            mapObject.anchoredPosition = mapOffset;
            mapTransform.defaultSelectable = mapDefaultSelectable;
            mapTransform.rectTransform.sizeDelta =
                new Vector2(mapObject.sizeDelta.x * mapObject.localScale.x, mapObject.sizeDelta.y * mapObject.localScale.y);

            foreach (var j in mapTeleportConnections)
            {
                j.icon.SetPosition(j.point);
            }
        }
    }
    
    public override GameObject GetFloorNodePrefab(int randomSeed)
    {
        // The seed is ignored; every call returns the same prefab.
        return floorNodePrefab;
    }
}
