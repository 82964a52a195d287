using System.IO;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The fake title, the options, language and costume panels, the title scene with its save slots, and what a run saves,
// from the start and the next start on the same home folder, through the scenes' buttons (their clicks as wired).
public class TitleAndSaveSceneTests : FirstSceneTest
{
    public TitleAndSaveSceneTests()
    {
        SceneManager.RegisterScene(FirstScene.TitleSceneName, FirstScene.BuildTitle);
    }

    /// <summary>Clicks the button of that name below the object.</summary>
    static void Click(Component under, string name)
    {
        Click(under.GetComponentsInChildren<Button>(true).First(b => b.name == name));
    }

    /// <summary>Clicks the button (its onClick, as the scene wires it).</summary>
    static void Click(Button button)
    {
        Assert.True(button.IsInteractable());
        button.onClick.Invoke();
        Step(2);
    }

    /// <summary>The open input box: types the text and clicks yes.</summary>
    static UI_MessageBox_InputYesNo Answer(string text)
    {
        var box = Element<UI_MessageBox_InputYesNo>();
        Assert.True(box.IsOpened);
        box.input.text = text;
        Click(box.yesButton);
        return box;
    }

    /// <summary>Clicks yes on the open yes/no box.</summary>
    static void Yes() => Click(Object.FindObjectsOfType<UI_MessageBox_YesNo>().Single().yesButton);

    // A new game shows the fake title; its start asks for the player's name, refuses an empty one, and with a name
    // closes the title on the player who bears it.
    [Fact]
    public void FakeTitleStartAsksForANameAndStarts()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var lobby = Element<UI_FakeTitleLobby>();
        Step(2);
        Assert.True(lobby.IsOpened);

        Click(lobby, "StartButton");
        Assert.True(Answer("   ").IsOpened);
        Assert.True(lobby.IsOpened);
        Assert.False(Answer("Bunny").IsOpened);
        Assert.False(lobby.IsOpened);
        Assert.Equal(("Bunny", "Bunny"), (SaveManager.Current.GetString("PlayerName"), player.playerNameSource));
        Assert.Empty(Exceptions);
    }

    /// <summary>Steps the option row's selection box right, as the right key does on the selected row.</summary>
    static void Right(Component page, string row)
    {
        page.GetComponentsInChildren<UI_HorizontalSelectionBox>().Single(b => b.name == row).OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
    }

    // The fake title's options button opens the options panel on its first page; the camera shake stepped past its
    // strongest (off) and the frame rate limit on the display page are saved as the panel closes, and the next start
    // applies them: the limit set, no camera shake.
    [Fact]
    public void OptionsChangedInThePanelAreSavedAndAppliedAtTheNextStart()
    {
        StartOnFirstFloor();
        Step(2);
        Click(Element<UI_FakeTitleLobby>(), "OptionsButton");
        var options = Element<UI_OptionsPanel>();
        Assert.True(options.IsOpened);
        Assert.Equal(new[] { true, false, false }, options.tab.tabContents.Select(c => c.activeSelf));
        Right(options.tab.tabContents[0].transform, "CameraShake");
        Click(options, "DisplayTabButton");
        Right(options.tab.tabContents[1].transform, "LimitFPS");
        Click(options, "CloseButton");
        Assert.False(options.IsOpened);

        Application.targetFrameRate = -1;
        RestartOnFirstFloor();
        Assert.Equal(60, Application.targetFrameRate);
        var shake = new GameObject("Shake").AddComponent<ShakeCamera>();
        shake.Activate(Vector3.zero, EShakeCameraType.Impact, new Vector2(10, 0), 1f, 1f);
        Assert.Equal(0f, shake.GetOffset(Vector3.zero, 0.01f).magnitude);
        Assert.Empty(Exceptions);
    }

    // At a new game the language panel lists a button a language file; the one chosen (and confirmed) is shown at
    // once and again at the next start, which no longer asks.
    [Fact]
    public void LanguageChosenInThePanelHoldsAtTheNextStart()
    {
        StartOnFirstFloor();
        Step(2);
        var panel = Element<UI_LanguagePanel>();
        Assert.True(panel.IsOpened);
        var buttons = panel.buttonContainer.GetComponentsInChildren<UI_LanguageButton>();
        Assert.Equal(new[] { "en-US", "ko-KR" }, buttons.Select(b => b.text.text).OrderBy(t => t));
        Click(buttons.Single(b => b.text.text == "ko-KR").GetComponent<Button>());
        Yes();
        Assert.False(panel.IsOpened);
        Assert.Equal("ko-KR", LocalizationManager.Instance.CurrentLanguage);

        RestartOnFirstFloor();
        Step(2);
        Assert.Equal("ko-KR", LocalizationManager.Instance.CurrentLanguage);
        Assert.False(Element<UI_LanguagePanel>().IsOpened);
        Assert.Empty(Exceptions);
    }

    /// <summary>A costume of the game's class with its default skin, registered where the costume database loads them.</summary>
    static void Costume(string id, ECostumeUnlockType type)
    {
        var costume = ScriptableObject.CreateInstance<CostumeEntity>();
        (costume.name, costume.id, costume.costumeType) = (id, id, type);
        Resources.Register("Costume/" + id, costume);
        var skin = ScriptableObject.CreateInstance<CostumeSkinEntity>();
        (skin.name, skin.skinID, skin.relatedCostumeID) = (id + "_Default", id + "_Default", id);
        Resources.Register("CostumeSkin/" + skin.skinID, skin);
    }

    // The costume panel lists the costumes; a click on a locked one changes nothing, one on an unlocked one puts it on
    // the player and keeps it as the profile's costume.
    [Fact]
    public void CostumePanelChangesTheCostumeAndRefusesALockedOne()
    {
        Costume("Knight", ECostumeUnlockType.Default);
        Costume("Ghost", ECostumeUnlockType.Locked);
        PlayerAvatar player = StartOnFirstFloor();
        var panel = Element<UI_CostumePanel>();
        panel.Open();
        Step(2);
        var elements = panel.contentsZone.GetComponentsInChildren<UI_CostumeListElement>();
        Assert.Equal(new[] { "Ghost", "Knight", "PinkRabbit" }, elements.Select(e => e.Costume.id).OrderBy(id => id));
        Assert.Equal("PinkRabbit", player.currentCostume);

        Click(elements.Single(e => e.Costume.id == "Ghost").button);
        Assert.Equal("PinkRabbit", player.currentCostume);
        UI_CostumeListElement knight = elements.Single(e => e.Costume.id == "Knight");
        Click(knight.button);
        Assert.Equal(("Knight", "Knight_Default"), (player.currentCostume, player.currentCostumeSkin));
        Assert.Equal("Knight", SaveManager.Current.GetString("PlayerCostume"));
        Assert.True(knight.equippedCursor.gameObject.activeSelf);
        Assert.Empty(Exceptions);
    }

    // Money picked up and a rename (the stats panel's rename button) in a run are kept: the run is saved with each
    // player's session as the player takes the stairs, and the next start brings both back.
    [Fact]
    public void MoneyAndARenameInARunAreThereAfterTheNextStart()
    {
        PlayerAvatar player = StartOnFirstFloor();
        int money = player.Money;
        GameObject coin = EngineLoop.CreatePrefab("Money", typeof(NetworkIdentity), typeof(TopdownActorRenderingMetadata), typeof(Money));
        var actor = coin.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = new GameObject("Body", typeof(SpriteRenderer)).transform;
        actor.body.SetParent(coin.transform, false);
        actor.bodyRenderer = actor.body.GetComponent<SpriteRenderer>();
        NetworkServer.Spawn(Object.Instantiate(coin, player.transform.position + Vector3.right, Quaternion.identity));
        Step(60);
        Assert.Equal(money + 10, player.Money);

        Tap("OpenStatsPanel");
        var stats = Element<UI_StatsPanel>();
        Assert.True(stats.IsOpened);
        Click(stats.renameButton.GetComponent<Button>());
        Answer("Hopper");
        Assert.Equal("Hopper", player.playerNameSource);
        TapUI("Cancel");

        // The town's stairs lead back to its start.
        GameObject stair = EngineLoop.CreatePrefab("Stair", typeof(BoxCollider2D), typeof(Interactable), typeof(DungeonStairCustom));
        (stair.GetComponent<DungeonStairCustom>().floorName, stair.GetComponent<DungeonStairCustom>().spawnPointId) = ("TheRabbittown", "STARTINGPOINT");
        Object.Instantiate(stair, player.transform.position + Vector3.right, Quaternion.identity);
        Step(2);
        Tap("Interactive");
        Step(30);

        player = RestartOnFirstFloor();
        Assert.Equal((money + 10, "Hopper"), (player.Money, player.playerNameSource));
        Assert.Empty(Exceptions);
    }

    // Leaving the game (Esc's pause panel, its title button) opens the title. With the data agreement and the language
    // answered, the tree grows and the menu takes clicks: the profiles list the slot played; choosing an empty slot
    // makes it and keeps the choice where the game reads it, the first slot is deleted with its backups, and the start
    // button plays on the new slot.
    [Fact]
    public void LeavingTheGameOpensTheTitleWhereSlotsAreChosenMadeAndDeleted()
    {
        StartOnFirstFloor();
        Step(60); // the loading screen fades out
        TapUI("Cancel");
        var pause = Element<UI_PausePanel>();
        Assert.True(pause.IsOpened);
        Click(pause, "TitleButton");
        Yes();
        Step(90);
        Assert.Equal(FirstScene.TitleSceneName, SceneManager.GetActiveScene().name);
        var title = Object.FindObjectOfType<TitleSceneUIControlnitializer>();
        Assert.True(title.dataPanel.IsOpened && title.languagePanel.IsOpened);
        Click(title.dataPanel, "AgreeButton");
        Click(title.languagePanel.GetComponentsInChildren<UI_LanguageButton>().Single(b => b.text.text == "en-US").GetComponent<Button>());
        Yes();
        Step(150);
        Assert.True(title.interactableHud.interactable);

        Click(title.defaultPanel, "ProfilesButton");
        var profiles = Object.FindObjectOfType<UI_SaveProfilePanel>();
        Assert.Equal(new[] { true, false, false }, profiles.profileButtons.Select(b => b.deleteButton.activeSelf));
        Click(profiles.profileButtons[1].GetComponent<Button>());
        Assert.False(profiles.IsOpened);
        Assert.True(SaveData.Exists("SLOT2"));
        Assert.Equal("SLOT2", OptionsBinding.Instance.Options.GetString("SelectedProfile"));

        Click(title.defaultPanel, "ProfilesButton");
        Assert.Equal(new[] { false, true, false }, profiles.profileButtons.Select(b => b.selectedImage.gameObject.activeSelf));
        Click(profiles.profileButtons[0], "DeleteButton");
        Yes();
        Assert.False(SaveData.Exists(SaveManager.defaultSlotName));
        Assert.Empty(Directory.GetFiles(SaveData.CommonPath, SaveManager.defaultSlotName + "backup_*"));
        Assert.Equal(new[] { false, true, false }, profiles.profileButtons.Select(b => b.deleteButton.activeSelf));
        Click(profiles, "CloseButton");

        Click(title.defaultPanel, "StartButton");
        Step(60);
        Assert.True(NetworkClient.localPlayer && DungeonManager.Instance.eachPlayersPosition.ContainsKey(NetworkClient.localPlayer.netId));
        Assert.Equal("SLOT2", SaveManager.Current.BindedFileName);
        Assert.Empty(Exceptions);
    }

    // A slot whose profile file is damaged loads from its backup at the next start, and its backups stay readable (none
    // is a copy of the damaged file), so the start after that loads it again.
    [Fact]
    public void DamagedSlotLoadsFromItsBackupAndTheBackupsStayReadable()
    {
        StartOnFirstFloor();
        Tap("OpenStatsPanel");
        Click(Element<UI_StatsPanel>().renameButton.GetComponent<Button>());
        Answer("Hopper");
        RestartOnFirstFloor();
        File.WriteAllText(Path.Combine(SaveData.CommonPath, SaveManager.defaultSlotName + SaveData.Extension), "damaged");

        PlayerAvatar player = RestartOnFirstFloor();
        Assert.Equal("Hopper", player.playerNameSource);
        string[] backups = Directory.GetFiles(SaveData.CommonPath, SaveManager.defaultSlotName + "backup_*");
        Assert.NotEmpty(backups);
        Assert.All(backups, b => Assert.True(new SaveData(true).LoadFromString(File.ReadAllText(b))));
        Assert.Equal("Hopper", RestartOnFirstFloor().playerNameSource);
        Assert.Empty(Exceptions);
    }
}
