// The start: the run. Steps frames while the game's code boots, starts the game as the title's new-game button would
// (StartHost on the network manager), steps until the player's avatar stands on the first floor, and prints what the
// game's code did: the save slot, the seed, the chapter, the floor and its rooms, the player's position and HP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mirror;
using UnityEngine;

static class GameRun
{
    /// <summary>Frames the run may take to reach the first floor (two minutes of game time).</summary>
    const int MaxFrames = 60 * 120;

    public static int Play()
    {
        string slot = SaveManager.defaultSlotName;
        bool slotExisted = SaveData.Exists(slot);

        // The first frame loads the first scene: FastGameStarter.Awake loads or creates the slot and makes the network manager.
        EngineLoop.Step();
        var manager = NetworkManager.singleton as BratavexNetworkManager;
        if (!manager || SaveManager.Current == null)
        {
            Console.WriteLine("The first scene did not boot: no network manager or no save slot.");
            return 1;
        }
        Console.WriteLine($"Save slot {slot}: {(slotExisted ? "found and loaded" : "not found, created")} ({SaveData.CommonPath})");

        // As for a button's handler, an exception thrown by the game's code is logged and the frames go on.
        try { manager.StartHost(); }
        catch (Exception e) { Debug.LogException(e); }

        PlayerAvatar avatar = null;
        FloorGenerator floor = null;
        int frame = 0;
        for (; frame < MaxFrames && !floor; frame++)
        {
            EngineLoop.Step();
            avatar = NetworkClient.localPlayer ? NetworkClient.localPlayer.GetComponent<PlayerAvatar>() : null;
            floor = FloorOf(avatar);
        }

        DungeonManager dungeon = DungeonManager.Instance;
        Console.WriteLine($"Seed: {SaveManager.CurrentRun.GetInt("Seed", -1)}");
        Console.WriteLine($"Chapter (race id): {SaveManager.CurrentRun.GetInt("CurrentGame", -1)}");
        if (dungeon)
        {
            Console.WriteLine($"Dungeon: {dungeon.sortedStages.Count} stages ({string.Join(", ", dungeon.sortedStages)}), {dungeon.generatedFloors.Count} floors generated");
        }
        if (!floor)
        {
            Console.WriteLine($"The player's avatar did not reach a floor within {MaxFrames} frames"
                + (avatar ? $" (avatar at {avatar.transform.position})." : " (no avatar spawned)."));
            return Finish(1);
        }

        FloorData data = dungeon.generatedFloors[floor.guid];
        Console.WriteLine($"Floor: {data.name} (stage {data.stageName}, seed {data.seed}), generated after {frame} frames; size {floor.Size}, center {floor.Center}");
        // The floor's rooms as it hands them to the HUD map (null for a floor without a room map).
        var rooms = floor.CreateHUDMapUI()?.ToList();
        Console.WriteLine($"Rooms: {(rooms == null ? "none (the floor keeps no room map)" : rooms.Count.ToString())}");
        foreach (HUDMapData room in rooms ?? new List<HUDMapData>())
            Console.WriteLine($"  {room.name}: {room.bottomLeft} to {room.topRight}, difficulty {room.difficulty}");
        Console.WriteLine($"Player: {avatar.name} at {avatar.transform.position}, HP {avatar.hp}/{avatar.MaxHp}");
        return Finish(0);
    }

    /// <summary>The generated floor the avatar stands on (the dungeon's record of each player's floor), or null.</summary>
    static FloorGenerator FloorOf(PlayerAvatar avatar)
    {
        if (!avatar || !DungeonManager.Instance || DungeonManager.Instance.IsHostTraveling) return null;
        if (!DungeonManager.Instance.eachPlayersPosition.TryGetValue(avatar.netId, out string guid)) return null;
        FloorGenerator floor = FloorGenerator.FindByGuid(guid);
        return floor && floor.GenerateSuccess ? floor : null;
    }

    /// <summary>Quits as the player would (OnApplicationQuit) and waits for the game's background save writes.</summary>
    static int Finish(int exitCode)
    {
        Application.Quit(exitCode);
        while (SaveManager.IsSaving == SaveManager.ESaveState.Saving) Thread.Sleep(10);
        EngineLoop.Step();
        Console.WriteLine($"Save slot {SaveManager.defaultSlotName} on disk: {SaveData.Exists(SaveManager.defaultSlotName)}");
        return exitCode;
    }
}
