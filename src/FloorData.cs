using System;

/// <summary>
/// One floor of the generated dungeon, made by a stage's GenerateStage and kept by DungeonManager
/// (and in the run save) under its guid. The floor object is created from the prefab with
/// prefabAssetId when a player first moves there; its position on the world map is the node data.
/// </summary>
[Serializable]
public class FloorData
{
    public string guid = "";
    /// <summary>Name of the floor prefab.</summary>
    public string name = "";
    public string stageName = "";
    public int seed;
    public uint prefabAssetId;

    // World map node
    public int globalX;
    public int globalY;
    public int nodeProgress;
    public int nodeAnchoredPositionX;
    public int nodeAnchoredPositionY;
    public bool isHidden;
    public string[] connectionToOtherFloors = new string[0];

    // Contents
    public int difficulty;
    public EFloorMainEventType mainEventType = EFloorMainEventType.Unknown;
    public EFloorThreatType threatType = EFloorThreatType.Unknown;
    /// <summary>The hard battle mode of the floor ("" for none).</summary>
    public string disturbance = "";
    public string questBoardEventId = "";
    public bool hasTraveler;
    /// <summary>Values of generateMerchantType.</summary>
    public static class GenerateMerchantType
    {
        public const int Blue = 1;
        public const int Red = 2;
    }

    /// <summary>The merchant the floor gets (GenerateMerchantType; 0 for none).</summary>
    public int generateMerchantType;
    /// <summary>How many hidden rooms a procedural floor hides.</summary>
    public int hiddenRoomCount;
    public int luckyType;
    public int pdType;

    // View
    public bool cameraEffect_Sepia;
}
