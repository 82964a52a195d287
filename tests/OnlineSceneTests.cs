using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Mirror;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using AchievementData = HeathenEngineering.SteamworksIntegration.AchievementData;
using Object = UnityEngine.Object;

// Steam, analytics and the dimension pocket from the first scene (host/FirstScene.Online.cs): the scene's Steam manager
// (Steam is up only where a test configures an app id), the workshop panel, the game over's analytics record posted to
// a collector the host map points at this machine, and the pocket chosen at a game over.
public class OnlineSceneTests : FirstSceneTest
{
    readonly string[] variables = { "SteamAppId", "UNITY_WEBREQUEST_HOST_MAP" };
    readonly string[] oldValues;

    public OnlineSceneTests()
    {
        oldValues = Array.ConvertAll(variables, Environment.GetEnvironmentVariable);
    }

    public override void Dispose()
    {
        for (int i = 0; i < variables.Length; i++) Environment.SetEnvironmentVariable(variables[i], oldValues[i]);
        Application.dataPath = null;
        base.Dispose();
    }

    /// <summary>An achievement trigger of a scene: its achievement, unlocked at its start while its destiny switch is on.</summary>
    static void AchievementTrigger(string switchId, string achievementId)
    {
        GameObject prefab = EngineLoop.CreatePrefab("AchievementTrigger", typeof(UnlockSteamAchievementOnStart));
        foreach (var (field, value) in new[] { ("relatedDestinySwitchId", switchId), ("achievementId", achievementId) }) // [SerializeField]s
            typeof(UnlockSteamAchievementOnStart).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(prefab.GetComponent<UnlockSteamAchievementOnStart>(), value);
        Object.Instantiate(prefab);
    }

    // With Steam up, the scene's Steam manager lets a trigger whose switch is on unlock its achievement; one whose switch
    // is off leaves its own locked.
    [Fact]
    public void AchievementTriggerUnlocksInSteamWhileItsSwitchIsOn()
    {
        StartOnFirstFloor();
        Environment.SetEnvironmentVariable("SteamAppId", "480");
        string on = "ONLINE_" + Guid.NewGuid().ToString("N"), off = on + "_OFF";
        SwitchManager.SetDestinySwitch("MoleChiefDefeated");

        AchievementTrigger("MoleChiefDefeated", on);
        AchievementTrigger("AskardDefeated", off);
        Step();

        Assert.True(((AchievementData)on).IsAchieved);
        Assert.False(((AchievementData)off).IsAchieved);
        Assert.Empty(Exceptions);
    }

    // The workshop panel shows the prepared upload; its upload button asks for the item's id, and the upload, with no
    // Steam to take it, is refused with Steam's message.
    [Fact]
    public void WorkshopUploadWithoutSteamIsRefusedWithItsMessage()
    {
        StartOnFirstFloor();
        string data = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Data");
        string upload = Path.Combine(data, "AddOns", "Upload");
        Directory.CreateDirectory(Path.Combine(upload, "Mod"));
        File.WriteAllText(Path.Combine(upload, "Mod", "metadata.json"), "{ \"info\": { \"title\": \"Carrots\", \"description\": \"More carrots\" }, \"tags\": [ \"Language\" ] }");
        foreach (string thumbnail in new[] { "Thumbnail.png", "thumbnail.png" }) File.WriteAllBytes(Path.Combine(upload, thumbnail), new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
        Application.dataPath = data;
        var panel = Element<UI_SteamWorkshopPanel>();

        panel.Open();
        Assert.True(panel.uploadModGroup.activeSelf);
        Assert.Equal("Carrots", panel.uploadModTitle.text);
        panel.uploadButton.GetComponent<UI_BratavexButton>().onClick.Invoke();
        var id = Element<UI_MessageBox_InputYesNo>();
        Assert.True(id.IsOpened);
        id.yesButton.onClick.Invoke();

        var message = Element<UI_MessageBox_Yes>();
        Assert.True(message.IsOpened);
        Assert.Equal("Upload Fail : Steam is not running.", message.text.text);
        message.yesButton.onClick.Invoke();
        panel.Close();
        Assert.False(panel.IsOpened);
        Assert.Empty(Exceptions);
    }

    // A game over posts the run's record to the collector (mapped to a listener on this machine) once the player agreed
    // to the data collection, with an id of its own; without the agreement nothing goes out.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GameOverPostsItsRecordOnlyWithConsent(bool agreed)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            Environment.SetEnvironmentVariable("UNITY_WEBREQUEST_HOST_MAP", "game-event-collector.example=127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            PlayerAvatar player = StartOnFirstFloor();
            if (agreed) Element<UI_DataAgreementPanel>().Agree();
            else Element<UI_DataAgreementPanel>().Decline();
            Task<string> received = OptionsAchievementsAnalyticsTests.Collect(listener);

            player.ForceDie();
            OptionsAchievementsAnalyticsTests.StepUntil(() => received.IsCompleted, agreed ? 5000 : 500);

            Assert.True(Element<UI_GameOverLabel>().IsOpened);
            Assert.Equal(agreed, received.IsCompleted);
            if (agreed)
            {
                string request = received.Result;
                JObject record = JObject.Parse(request.Substring(request.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4));
                Assert.Equal("session_data", (string)record["log_type"]);
                Assert.NotEqual(Guid.Empty, (Guid)record["id"]);
            }
            Assert.Empty(Exceptions);
        }
        finally
        {
            listener.Stop();
        }
    }

    // At a game over the pocket panel shows the charms the player held; the player chooses up to the pocket's size (a
    // second common charm does not fit in a pocket of one) and closes it. The next run, once in the dungeon, brings the
    // chosen charm into the inventory, bound to its player.
    [Fact]
    public void PocketItemsChosenAtAGameOverComeIntoTheNextRun()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Charm(306);
        player.Inventory.dimensionPocket = 1; // the pocket's size, as the game grants it
        player.Inventory.AddItem(new ItemMetadata(101, 306));
        player.Inventory.AddItem(new ItemMetadata(102, 306));

        player.ForceDie();
        Step();
        Element<UI_GameOverLabel>().transform.Find("DimensionPocketButton").GetComponent<UI_BratavexButton>().onClick.Invoke();
        var pocket = Element<UI_DimensionPocketPanel>();
        Assert.True(pocket.IsOpened);
        UI_ItemIcon[] icons = pocket.itemIconContentZone.GetComponentsInChildren<UI_ItemIcon>();
        Assert.Equal(new[] { 101, 102 }, icons.Select(i => i.Item.instanceID).OrderBy(i => i));
        foreach (UI_ItemIcon icon in icons) icon.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Assert.Equal("1 / 1", pocket.capacityText.text);
        TapUI("Cancel");
        Assert.False(pocket.IsOpened);
        Assert.Equal(new[] { 306 }, player.localDataStorage.dimensionPocketItem);

        // The prologue's first death restarts the run by itself, in town, with nothing held.
        Step(60 * 8);
        player = NetworkClient.localPlayer.GetComponent<PlayerAvatar>();
        Assert.False(player.IsDead);
        Assert.Empty(player.Inventory.inventoryMatrix.Values.Where(i => i != null));
        player.CmdSetDungeonEnvironment("IsInDungeon", 1);

        NewItemOwnInstance charm = Assert.Single(player.Inventory.inventoryMatrix.Values.Where(i => i != null));
        Assert.Equal(306, charm.EntityID);
        Assert.Equal("1", DungeonManager.Instance.GetGlobalItemStatValue(charm.InstanceID, "OwnRestriction"));
        Assert.Equal(charm.InstanceID, Assert.Single(player.spawner.PocketDimensionItemStorage.items).instanceID);
        Assert.Empty(Exceptions);
    }
}
