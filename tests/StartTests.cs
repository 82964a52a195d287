using System.IO;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using Xunit;

// The start as host/ runs it: the first scene's boot objects (host/FirstScene.cs, compiled in here), the new game as the
// title's button starts it, frames until the player's avatar stands on the first floor; the data from src/Resources.
[Collection("Engine")]
public class StartTests : IDisposable
{
    readonly string home = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string oldDocuments = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");

    public StartTests()
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(home, "Documents"));
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("HOME", oldHome);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", oldDocuments);
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    /// <summary>The first scene started as the new game does, stepped until the player's avatar stands on its first floor.</summary>
    static PlayerAvatar StartOnFirstFloor(out string floorGuid)
    {
        SceneManager.RegisterScene("Game", FirstScene.Build);
        SceneManager.LoadScene("Game");
        EngineLoop.Step();
        Assert.True(SaveData.Exists(SaveManager.defaultSlotName));
        // Earlier tests leave the databases holding their own (destroyed) assets: load the shipped data again.
        RaceDatabase.Initialize();
        CostumeDatabase.Initialize();
        ItemDatabase.Initialize();
        FactionDatabase.Initialize();
        WeaponDatabase.Initialize();

        NetworkManager.singleton.StartHost();
        PlayerAvatar avatar = null;
        floorGuid = null;
        for (int frame = 0; frame < 600 && floorGuid == null; frame++)
        {
            EngineLoop.Step();
            avatar = NetworkClient.localPlayer ? NetworkClient.localPlayer.GetComponent<PlayerAvatar>() : null;
            if (avatar && !DungeonManager.Instance.IsHostTraveling) DungeonManager.Instance.eachPlayersPosition.TryGetValue(avatar.netId, out floorGuid);
        }

        return avatar;
    }

    [Fact]
    public void NewGameStartsThePrologueWithThePlayerOnItsFirstFloor()
    {
        PlayerAvatar avatar = StartOnFirstFloor(out string floorGuid);

        Assert.NotNull(floorGuid);
        Assert.Equal(0, DungeonManager.Instance.raceId);
        FloorData floor = DungeonManager.Instance.generatedFloors[floorGuid];
        Assert.Equal("TheRabbittown", floor.name);
        Assert.Equal("PrologueLobby", floor.stageName);
        Assert.True(FloorGenerator.FindByGuid(floorGuid).GenerateSuccess);
        Assert.Equal(new Vector3(3f, 2f, 0f), avatar.transform.position);
        Assert.True(avatar.hp > 0 && avatar.hp == avatar.MaxHp);
    }

    [Fact]
    public void HoldingTheMoveKeyMovesThePlayerAndReleasingItStops()
    {
        PlayerAvatar avatar = StartOnFirstFloor(out _);
        // The D key of the Player map's Move composite, pressed as a keyboard would.
        var right = (ButtonControl)PlayerInputController.Instance.playerInput.actions.FindActionMap("Player").FindAction("Move").controls
            .First(control => control.name == "d");
        Vector3 start = avatar.transform.position;

        right.SetPressed(true);
        for (int frame = 0; frame < 30; frame++) EngineLoop.Step();
        Vector3 moved = avatar.transform.position;
        Assert.True(moved.x > start.x + 0.5f, $"moved from {start} to {moved}");
        Assert.Equal(start.y, moved.y, 3);

        right.SetPressed(false);
        for (int frame = 0; frame < 10; frame++) EngineLoop.Step();
        Vector3 stopped = avatar.transform.position;
        for (int frame = 0; frame < 30; frame++) EngineLoop.Step();
        Assert.Equal(stopped, avatar.transform.position);
    }
}
