using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelvaRex;
using TMPro;
using UnityEngine;
using Xunit;
using AchievementData = HeathenEngineering.SteamworksIntegration.AchievementData;
using Object = UnityEngine.Object;

// Options changed in the option boxes, saved and applied again at the next start; Steam achievements unlocked by the
// start triggers while Steam runs (an app id is configured); analytics events posted to the collector, which the
// host map points at a listener on this machine. Options and saves go to a home folder of each test's own.
[Collection("Engine")]
public class OptionsAchievementsAnalyticsTests : IDisposable
{
    const string Collector = "game-event-collector.example";
    readonly string home = Path.Combine(Path.GetTempPath(), "options-tests-" + Guid.NewGuid().ToString("N"));
    readonly string[] variables = { "HOME", "XDG_DOCUMENTS_DIR", "SteamAppId", "UNITY_WEBREQUEST_HOST_MAP" };
    readonly string[] oldValues;
    readonly string oldStreaming = Application.streamingAssetsPath;

    public OptionsAchievementsAnalyticsTests()
    {
        EngineLoop.Reset();
        oldValues = Array.ConvertAll(variables, Environment.GetEnvironmentVariable);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("SteamAppId", null);
        Environment.SetEnvironmentVariable("UNITY_WEBREQUEST_HOST_MAP", null);
        Application.persistentDataPath = home;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        CostumeDatabase.Destroy(); // it may hold the costumes a test registered
        for (int i = 0; i < variables.Length; i++) Environment.SetEnvironmentVariable(variables[i], oldValues[i]);
        Application.streamingAssetsPath = oldStreaming;
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    /// <summary>A start of the program as far as options go: localization and the options binding.</summary>
    void StartOptions()
    {
        EngineLoop.Reset();
        string folder = Path.Combine(home, "StreamingAssets", "Localization");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "en-US.json"), "{ \"OFF\": \"Off\", \"ON\": \"On\", \"FPS\": \"fps\" }");
        Application.streamingAssetsPath = Path.Combine(home, "StreamingAssets");
        Object.Instantiate(EngineLoop.CreatePrefab("Localization", typeof(InitializeLocalization)));
        Object.Instantiate(EngineLoop.CreatePrefab("OptionsBinding", typeof(OptionsBinding)));
    }

    /// <summary>An option row of the options panel: a selection box with its value text; returns it opened.</summary>
    static T OptionBox<T>(int choices, Action<T, UI_HorizontalSelectionBox, UI_LocalizationStringText> setUp) where T : MonoBehaviour
    {
        var row = new GameObject(typeof(T).Name);
        row.SetActive(false);
        var box = row.AddComponent<UI_HorizontalSelectionBox>();
        box.numberOfElements = choices;
        var text = new GameObject("Value");
        text.transform.SetParent(row.transform, false);
        text.AddComponent<TextMeshProUGUI>();
        var option = row.AddComponent<T>();
        setUp(option, box, text.AddComponent<UI_LocalizationStringText>());
        row.SetActive(true);
        return option;
    }

    static LocalizedString[] Texts(params string[] keys) => Array.ConvertAll(keys, k => new LocalizedString(k));

    /// <summary>The camera offset of an impact shake next to the camera, as the option scales it.</summary>
    static float Shake()
    {
        var shake = new GameObject("Shake").AddComponent<ShakeCamera>();
        shake.Activate(Vector3.zero, EShakeCameraType.Impact, new Vector2(10, 0), 1f, 1f);
        return shake.GetOffset(Vector3.zero, 0.01f).magnitude;
    }

    static UI_OptionBox_LimitFPS FpsBox() => OptionBox<UI_OptionBox_LimitFPS>(5, (o, b, t) =>
        (o.box, o.valueText, o.valueDescriptions, o.valueLimits) = (b, t, Texts("OFF", "FPS", "FPS", "FPS", "FPS"), new[] { 0, 1, 2, 3, 4 }));

    // The player steps each box: the option takes the new value at once (camera shake off, party damage shown),
    // the row shows its text, the options are saved, and the next start loads them back, sets the frame rate
    // limit and shows them.
    [Fact]
    public void OptionsChangedInTheBoxesAreSavedAndAppliedAtTheNextStart()
    {
        StartOptions();
        Assert.Equal(0, Application.targetFrameRate);
        var damage = OptionBox<UI_OptionBox_PartyMemberDamage>(2, (o, b, t) => (o.box, o.valueText, o.valueDescriptions) = (b, t, Texts("OFF", "ON")));
        var shake = OptionBox<UI_OptionBox_Common_Integer>(4, (o, b, t) =>
            (o.optionKey, o.box, o.valueText, o.valueDescriptions, o.defaultValue) = ("CameraShake", b, t, Texts("OFF", "ON", "ON", "ON"), 3));
        var fps = FpsBox();
        Assert.Equal("Off", damage.valueText.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal((0, 3, 0), (damage.box.CurrentSelection, shake.box.CurrentSelection, fps.box.CurrentSelection));
        Assert.False(OptionsBinding.Instance.Options.HasKey("CameraShake")); // opening writes nothing back
        Assert.True(Shake() > 1f);

        damage.box.ChangeNext();
        shake.box.ChangeNext(); // past the last choice: back to the first
        fps.box.ChangeNext();
        Assert.True(OptionsBinding.Instance.Options.GetBool("PartyMemberDamage", false));
        Assert.Equal(0f, Shake());
        Assert.Equal(("On", "Off"), (damage.valueText.GetComponent<TextMeshProUGUI>().text, shake.valueText.GetComponent<TextMeshProUGUI>().text));
        bool changed = false;
        OptionsBinding.Instance.OnOptionsChanged += () => changed = true;
        OptionsBinding.Instance.Save();
        Assert.True(changed);

        Application.targetFrameRate = -1;
        StartOptions();
        Assert.Equal(60, Application.targetFrameRate);
        Assert.True(OptionsBinding.Instance.Options.GetBool("PartyMemberDamage", false));
        Assert.Equal(0f, Shake());
        Assert.Equal(1, FpsBox().box.CurrentSelection);
    }

    /// <summary>The SteamManager object of the boot scene (a singleton under that key).</summary>
    static void SteamManagerObject()
    {
        GameObject prefab = EngineLoop.CreatePrefab("SteamManager", typeof(SingletonObject), typeof(SteamManager));
        prefab.GetComponent<SingletonObject>().singletonGUID = "SteamManager";
        Object.Instantiate(prefab);
    }

    static SocialIDEntity Boss(string name)
    {
        var boss = ScriptableObject.CreateInstance<SocialIDEntity>();
        boss.name = name;
        return boss;
    }

    /// <summary>A scene with the boss clear trigger starts.</summary>
    static void BossClearScene(params UnlockSteamAchievementOnStart_BossClear.BossAchievement[] entries)
    {
        GameObject prefab = EngineLoop.CreatePrefab("AchievementTrigger", typeof(UnlockSteamAchievementOnStart_BossClear));
        prefab.GetComponent<UnlockSteamAchievementOnStart_BossClear>().bossAchievements = entries;
        Object.Instantiate(prefab);
        EngineLoop.Step();
    }

    // A cleared boss's achievement unlocks when the next scene starts, only while Steam runs; an uncleared boss's
    // and an entry without boss stay locked; later starts leave it unlocked, once.
    [Fact]
    public void BossClearUnlocksItsAchievementWhileSteamRuns()
    {
        string id = "BOSS_" + Guid.NewGuid().ToString("N"), other = id + "_OTHER", noBoss = id + "_NONE";
        SaveManager.CreateNew("T8");
        SaveManager.Current.SetInt("BossCleared_Boss_Mole", 1);
        SteamManagerObject();
        var entries = new[]
        {
            new UnlockSteamAchievementOnStart_BossClear.BossAchievement { bossSocialID = null, achievementID = noBoss },
            new UnlockSteamAchievementOnStart_BossClear.BossAchievement { bossSocialID = Boss("Boss_Mole"), achievementID = id },
            new UnlockSteamAchievementOnStart_BossClear.BossAchievement { bossSocialID = Boss("Boss_Askard"), achievementID = other },
        };

        BossClearScene(entries); // no app id: Steam is not running
        Assert.False(((AchievementData)id).IsAchieved);

        Environment.SetEnvironmentVariable("SteamAppId", "480");
        BossClearScene(entries);
        Assert.True(((AchievementData)id).IsAchieved);
        Assert.False(((AchievementData)other).IsAchieved);
        Assert.False(((AchievementData)noBoss).IsAchieved);

        BossClearScene(entries);
        Assert.True(((AchievementData)id).IsAchieved);
        Assert.False(((AchievementData)other).IsAchieved);
    }

    // The plain trigger unlocks when its destiny switch is on or it names none; without the SteamManager object
    // nothing unlocks even while Steam runs.
    [Theory]
    [InlineData("", false, true, true)]
    [InlineData("BossDoorOpened", false, true, false)]
    [InlineData("BossDoorOpened", true, true, true)]
    [InlineData("", false, false, false)]
    public void StartTriggerFollowsItsDestinySwitch(string switchId, bool switchOn, bool steamManager, bool unlocked)
    {
        string id = "START_" + Guid.NewGuid().ToString("N");
        Environment.SetEnvironmentVariable("SteamAppId", "480");
        SaveManager.CreateNew("T8");
        if (switchOn) SwitchManager.SetDestinySwitch(switchId);
        if (steamManager) SteamManagerObject();
        GameObject prefab = EngineLoop.CreatePrefab("AchievementTrigger", typeof(UnlockSteamAchievementOnStart));
        foreach (var (field, value) in new[] { ("relatedDestinySwitchId", switchId), ("achievementId", id) }) // [SerializeField]s
            typeof(UnlockSteamAchievementOnStart).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(prefab.GetComponent<UnlockSteamAchievementOnStart>(), value);
        Object.Instantiate(prefab);
        EngineLoop.Step();
        Assert.Equal(unlocked, ((AchievementData)id).IsAchieved);
    }

    // The hard mode trigger takes the best score over all costumes and unlocks every threshold it reaches.
    [Theory]
    [InlineData(0, 0, 0)]
    [InlineData(1, 0, 1)]
    [InlineData(14, 15, 2)]
    [InlineData(30, 2, 3)]
    public void HardModeTriggerUnlocksEveryThresholdOfTheBestCostume(int rabbitScore, int foxScore, int unlocked)
    {
        Environment.SetEnvironmentVariable("SteamAppId", "480");
        foreach (string name in new[] { "Rabbit", "Fox" })
        {
            var costume = ScriptableObject.CreateInstance<CostumeEntity>();
            (costume.name, costume.id) = (name, name);
            Resources.Register("Costume/" + name, costume);
        }
        CostumeDatabase.Initialize();
        SaveManager.CreateNew("T8");
        SaveManager.Current.SetInt("HardModeClearedHighestPoint_Costume_Rabbit", rabbitScore);
        SaveManager.Current.SetInt("HardModeClearedHighestPoint_Costume_Fox", foxScore);
        SteamManagerObject();
        string id = "HARD_" + Guid.NewGuid().ToString("N");
        GameObject prefab = EngineLoop.CreatePrefab("HardModeTrigger", typeof(UnlockSteamAchievementOnStart_HardMode));
        var trigger = prefab.GetComponent<UnlockSteamAchievementOnStart_HardMode>();
        (trigger.achievementID_HardMode_1, trigger.achievementID_HardMode_15, trigger.achievementID_HardMode_30) = (id + "_1", id + "_15", id + "_30");
        Object.Instantiate(prefab);
        EngineLoop.Step();
        Assert.Equal(new[] { unlocked >= 1, unlocked >= 2, unlocked >= 3 },
            new[] { "_1", "_15", "_30" }.Select(n => ((AchievementData)(id + n)).IsAchieved));
    }

    /// <summary>A one-request HTTP server on 127.0.0.1: answers 200 and hands back the request it read.</summary>
    internal static Task<string> Collect(TcpListener listener)
    {
        return Task.Run(async () =>
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            NetworkStream stream = client.GetStream();
            var request = new MemoryStream();
            var buffer = new byte[8192];
            while (true)
            {
                int n = await stream.ReadAsync(buffer);
                if (n == 0) break;
                request.Write(buffer, 0, n);
                string text = Encoding.UTF8.GetString(request.ToArray());
                int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (end < 0) continue;
                var length = System.Text.RegularExpressions.Regex.Match(text, @"Content-Length:\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (request.Length - Encoding.UTF8.GetByteCount(text.Substring(0, end + 4)) >= (length.Success ? int.Parse(length.Groups[1].Value) : 0)) break;
            }
            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            await stream.WriteAsync(answer);
            return Encoding.UTF8.GetString(request.ToArray());
        });
    }

    /// <summary>Runs frames until done or the time (milliseconds) has passed.</summary>
    internal static void StepUntil(Func<bool> done, int milliseconds)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < milliseconds)
        {
            EngineLoop.Step();
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>A session as the game over label builds it.</summary>
    static AnalyticsEvent_SessionData Session() => new AnalyticsEvent_SessionData
    {
        id = Guid.NewGuid(),
        created_at = DateTime.UtcNow,
        stage_name = "Moleland_2",
        chapter_id = 1,
        total_players = 1,
        game_version = BratavexUtility.ParseVersionToInt(Application.version),
        player1_level = 7,
        player1_costume = "Default",
        player1_inventory_snapshot = new System.Collections.Generic.List<AnalyticsItemData> { new AnalyticsItemData(1, 2, 301, 1, 3, 90) },
        player1_deal_stats = new System.Collections.Generic.List<AnalyticsDealStats> { new AnalyticsDealStats("Sword", 0, 12f) },
    };

    // With the player's consent (given in the options) the session goes out as a JSON POST to the collector, which the host map points at
    // this machine; the listener gets the body the game builds. Without consent, for a session of no version or
    // with the collector not mapped, nothing reaches the listener.
    [Theory]
    [InlineData(true, true, false, true)]
    [InlineData(false, true, false, false)]
    [InlineData(true, true, true, false)]
    [InlineData(true, false, false, false)]
    public void SessionAnalyticsReachTheMappedCollector(bool consent, bool mapped, bool noVersion, bool sent)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (mapped) Environment.SetEnvironmentVariable("UNITY_WEBREQUEST_HOST_MAP", Collector + "=127.0.0.1:" + port);
            StartOptions();
            var agreement = OptionBox<UI_DataCollectionAgreementBox>(2, (o, b, t) => (o.box, o.valueText, o.valueDescriptions) = (b, t, Texts("OFF", "ON")));
            if (consent) agreement.box.ChangeNext();
            Task<string> received = Collect(listener);
            AnalyticsEvent_SessionData session = Session();
            if (noVersion) session.game_version = -1;

            PelvaRexManager.RecordAnalyticsEvent_SessionData(session).Forget();
            StepUntil(() => received.IsCompleted, sent ? 5000 : 500);
            Assert.Equal(sent, received.IsCompleted);
            if (!sent) return;

            string request = received.Result;
            Assert.StartsWith("POST / HTTP/1.1", request);
            Assert.Contains("Host: " + Collector, request);
            Assert.Contains("Content-Type: application/json", request);
            JObject body = JObject.Parse(request.Substring(request.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4));
            Assert.Equal("session_data", (string)body["log_type"]);
            Assert.Equal(session.id, (Guid)body["id"]);
            Assert.Equal("Moleland_2", (string)body["stage_name"]);
            Assert.Equal(session.game_version, (int)body["game_version"]);
            Assert.Equal(7, (int)body["player1_level"]);
            Assert.Equal(301, (int)body["player1_inventory_snapshot"][0]["id"]);
            Assert.Equal(JTokenType.Null, body["player1_deal_stats"].Type);
            Assert.Equal(JTokenType.Null, body["player2_inventory_snapshot"].Type);
        }
        finally
        {
            listener.Stop();
        }
    }
}
