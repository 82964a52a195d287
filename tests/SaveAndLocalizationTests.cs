using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Save slots, boot and localization. SaveData keeps its files in the user's documents folder (SaveData.CommonPath),
// so each test gets a home folder of its own under the temp folder, as host/ does for a run.
[Collection("Engine")]
public class SaveAndLocalizationTests : IDisposable
{
    const string Slot = SaveManager.defaultSlotName;
    readonly string home = Path.Combine(Path.GetTempPath(), "save-loc-tests-" + Guid.NewGuid().ToString("N"));
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string oldDocuments = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
    readonly string oldStreaming = Application.streamingAssetsPath;

    public SaveAndLocalizationTests()
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(home, "Documents"));
        Assert.StartsWith(home, SaveData.CommonPath);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("HOME", oldHome);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", oldDocuments);
        Application.streamingAssetsPath = oldStreaming;
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    /// <summary>A start of the program: the first scene's FastGameStarter with its "Managers" network manager prefab.</summary>
    static void Boot()
    {
        GameObject managers = EngineLoop.CreatePrefab("NetworkManager", typeof(BratavexNetworkManager), typeof(SingletonObject));
        managers.GetComponent<SingletonObject>().singletonGUID = "Managers";
        GameObject starter = EngineLoop.CreatePrefab("FastGameStarter", typeof(FastGameStarter));
        starter.GetComponent<FastGameStarter>().networkManagerPrefab = managers.GetComponent<BratavexNetworkManager>();
        Object.Instantiate(starter);
    }

    static void Restart()
    {
        EngineLoop.Reset();
        Boot();
    }

    // The first start creates the slot (profile and run) and marks the fake title; what the game writes into them,
    // saved, comes back with its types on the next start of the program, which is no longer a new game.
    [Fact]
    public void SlotIsCreatedWrittenSavedAndLoadedBackOnTheNextStart()
    {
        Assert.False(SaveData.Exists(Slot));
        Boot();
        Assert.True(SaveData.Exists(Slot) && SaveData.Exists(Slot + "TMP"));
        Assert.True(SaveManager.CurrentRun.GetBool("FakeTitle"));

        SaveManager.Current.SetBool("TutorialDone", true);
        SaveManager.Current.SetInt("Sapphire", 42);
        SaveManager.Current.SetFloat("PlayTime", 12.5f);
        SaveManager.Current.SetString("PlayerName", "<토끼 & \"Rabbit\">");
        SaveManager.CurrentRun.SetInt("Floor", 3);
        SaveManager.CurrentRun.SetBool("FakeTitle", false);
        SaveData written = SaveManager.Current;
        Boot(); // a later scene's starter: the managers are up, so the slot is not loaded again
        Assert.Same(written, SaveManager.Current);
        SaveManager.Save();

        Restart();
        Assert.NotSame(written, SaveManager.Current);
        Assert.True(SaveManager.Current.GetBool("TutorialDone"));
        Assert.Equal(42, SaveManager.Current.GetInt("Sapphire"));
        Assert.Equal(12.5f, SaveManager.Current.GetFloat("PlayTime"));
        Assert.Equal("<토끼 & \"Rabbit\">", SaveManager.Current.GetString("PlayerName"));
        Assert.Equal(3, SaveManager.CurrentRun.GetInt("Floor"));
        Assert.False(SaveManager.CurrentRun.GetBool("FakeTitle"));
    }

    // A profile that can't be read is taken from the newest readable backup (made when the last good one loaded);
    // without one the start makes a fresh profile, and the slot does not count as a new game.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UnreadableProfileComesFromItsBackupOrStartsOver(bool hasBackup)
    {
        Boot();
        SaveManager.Current.SetInt("Sapphire", 7);
        SaveManager.CurrentRun.SetBool("FakeTitle", false);
        SaveManager.Save();
        Restart();
        if (!hasBackup)
        {
            SaveManager.DeleteFile(Slot, includeBackups: true);
        }
        File.WriteAllText(Path.Combine(SaveData.CommonPath, Slot + SaveData.Extension), "not a save");

        Restart();
        Assert.Equal(hasBackup ? 7 : 0, SaveManager.Current.GetInt("Sapphire"));
        Assert.False(SaveManager.CurrentRun.GetBool("FakeTitle"));
    }

    // OnSaveBegin comes at once; OnSaveEnd on a later frame (HandleSaveProgress), once the file holds the values of
    // the moment Save() was called (a later change waits for the next save).
    [Fact]
    public void SaveEndIsRaisedOnAFrameAfterTheWrite()
    {
        Boot();
        Object.Instantiate(EngineLoop.CreatePrefab("HandleSaveProgress", typeof(HandleSaveProgress)));
        SaveManager.Current.SetInt("DeathCount", 5);
        int begun = 0, ended = 0, onDisk = -1;
        Action begin = () => begun++;
        Action end = () =>
        {
            ended++;
            var fresh = new SaveData(true);
            fresh.Load(Slot);
            onDisk = fresh.GetInt("DeathCount");
        };
        SaveManager.OnSaveBegin += begin;
        SaveManager.OnSaveEnd += end;
        try
        {
            SaveManager.Save(saveRun: false);
            SaveManager.Current.SetInt("DeathCount", 6);
            Assert.Equal(1, begun);
            for (int frame = 0; frame < 500 && ended == 0; frame++)
            {
                Thread.Sleep(2);
                EngineLoop.Step();
            }
            Assert.Equal(1, ended);
            Assert.Equal(5, onDisk);
        }
        finally
        {
            SaveManager.OnSaveBegin -= begin;
            SaveManager.OnSaveEnd -= end;
        }
    }

    /// <summary>The language files in StreamingAssets/Localization, and the scene's InitializeLocalization.</summary>
    void StartLocalization()
    {
        string folder = Path.Combine(home, "StreamingAssets", "Localization");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "en-US.json"),
            "{ \"GREETING\": \"Hello\", \"ITEM_GET\": \"Got {ITEM}.\", \"UNTRANSLATED\": \"English only\", \"EN_ONLY\": \"Only here\" }");
        File.WriteAllText(Path.Combine(folder, "ko-KR.json"),
            "{ \"GREETING\": \"안녕\", \"ITEM_GET\": \"{ITEM}(을)를 얻었다.\", \"UNTRANSLATED\": \"\", \"KO_EMPTY\": \"\", "
            + "\"SWAP\": \"{A}(을)를 {B}(으)로 바꿨다.\" }");
        File.WriteAllText(Path.Combine(folder, "broken.json"), "{ not json");
        Application.streamingAssetsPath = Path.Combine(home, "StreamingAssets");
        Object.Instantiate(EngineLoop.CreatePrefab("Localization", typeof(InitializeLocalization)));
    }

    // Text of a key in the chosen language (a file that does not parse is no language), followed by LocalizedString
    // when the language changes; values filled in, Korean particles chosen by the value's last syllable.
    [Fact]
    public void KeyTextFollowsTheLanguageWithValuesAndParticles()
    {
        StartLocalization();
        var manager = LocalizationManager.Instance;
        Assert.Equal(new[] { "en-US", "ko-KR" }, manager.Languages.OrderBy(l => l));
        Assert.Equal("en-US", manager.CurrentLanguage);
        LocalizedString itemGet = "ITEM_GET";
        Assert.Equal("Got sword.", itemGet.ToString().Convert("ITEM", "sword"));

        string changed = null;
        manager.OnLanguageChanged += language => changed = language;
        manager.LoadLanguage(LocalizationManager.Korean);
        Assert.Equal("ko-KR", changed);
        Assert.Equal("안녕", Loc._("GREETING"));
        Assert.Equal("검을 얻었다.", itemGet.ToString().Convert("ITEM", "검"));
        Assert.Equal("사과를 얻었다.", Loc.Convert(itemGet.ToString(), "ITEM", "사과"));
    }

    // The language saved in the options (as the language button saves it) is the one the next start picks.
    [Fact]
    public void SavedLanguageOptionIsChosenAtStart()
    {
        var options = new SaveData(false, ".xml");
        options.CreateNew("Options");
        options.SetString("GamePlayLanguage", LocalizationManager.Korean);
        options.Save();
        Object.Instantiate(EngineLoop.CreatePrefab("OptionsBinding", typeof(OptionsBinding)));
        StartLocalization();
        Assert.Equal("ko-KR", LocalizationManager.Instance.CurrentLanguage);
    }

    // A key missing or left empty in the current language: the fallback language's text, "####" for an empty one
    // the fallback lacks, else the key itself.
    [Theory]
    [InlineData("GREETING", "안녕")]
    [InlineData("UNTRANSLATED", "English only")]
    [InlineData("KO_EMPTY", "####")]
    [InlineData("EN_ONLY", "Only here")]
    [InlineData("NOWHERE", "NOWHERE")]
    [InlineData("", "")]
    public void MissingOrEmptyTextFallsBack(string key, string expected)
    {
        StartLocalization();
        LocalizationManager.Instance.LoadLanguage(LocalizationManager.Korean);
        Assert.Equal(expected, Loc._(key));
    }

    // All values go in before the particles are chosen, each by the last syllable in front of it (a colour tag
    // around a value is skipped; a final ㄹ takes 로).
    [Theory]
    [InlineData("검", "활", "<color=#FF0000FF>검</color>을 활로 바꿨다.")]
    [InlineData("도끼", "방패", "<color=#FF0000FF>도끼</color>를 방패로 바꿨다.")]
    [InlineData("창", "검", "<color=#FF0000FF>창</color>을 검으로 바꿨다.")]
    public void ParticlesFollowTheFilledInValues(string a, string b, string expected)
    {
        StartLocalization();
        LocalizationManager.Instance.LoadLanguage(LocalizationManager.Korean);
        LocalizedString swap = "SWAP";
        Assert.Equal(expected, swap.ToString().Convert(new Loc.KeywordValue("A", a, Color.red), new Loc.KeywordValue("B", b)));
    }
}
