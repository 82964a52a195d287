using UnityEngine;
using Xunit;

// The start as host/ runs it (FirstSceneTest): the first scene's boot objects, the new game as the title's button starts
// it, frames until the player's avatar stands on the first floor; the data from src/Resources.
public class StartTests : FirstSceneTest
{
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
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void HoldingTheMoveKeyMovesThePlayerAndReleasingItStops()
    {
        PlayerAvatar avatar = StartOnFirstFloor(out _);
        Vector3 start = avatar.transform.position;

        // The D key of the Player map's Move composite, pressed as a keyboard would.
        Press("Move", "d");
        Step(28);
        Vector3 moved = avatar.transform.position;
        Assert.True(moved.x > start.x + 0.5f, $"moved from {start} to {moved}");
        Assert.Equal(start.y, moved.y, 3);

        Release("Move", "d");
        Step(8);
        Vector3 stopped = avatar.transform.position;
        Step(30);
        Assert.Equal(stopped, avatar.transform.position);
    }
}
