// The start: the title scene built in code, as FirstScene.cs builds the first one. Leaving a game loads it
// (BratavexNetworkManager.GoToTitleScene, titleSceneName): the title's controller (TitleSceneUIControlnitializer) with its
// camera, light, tree and the panels it opens and waits for, the save profile panel with a button a slot, and the title
// menu, whose start button starts the game as host as the first scene's new game does (the managers stay loaded).
using Mirror;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The title scene's name (BratavexNetworkManager.titleSceneName).</summary>
    public const string TitleSceneName = "Title";

    /// <summary>The save slots the save profile panel offers.</summary>
    static readonly string[] ProfileSlots = { SaveManager.defaultSlotName, "SLOT2", "SLOT3" };

    /// <summary>Scene builder (SceneManager.RegisterScene): the title scene's objects, as its scene file would hold them.</summary>
    public static void BuildTitle()
    {
        // Inactive while its fields are set, so the controller's Awake sees them as a loaded scene's object would.
        var title = new GameObject("Title");
        title.SetActive(false);
        var controller = title.AddComponent<TitleSceneUIControlnitializer>();
        controller.mainCamera = Child(title, "Camera", typeof(Camera)).GetComponent<Camera>();
        controller.globalLight = Child(title, "GlobalLight", typeof(Light2D)).GetComponent<Light2D>();
        controller.starRenderer = Child(title, "Stars", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        controller.fogRenderer = Child(title, "Fog", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        controller.particle = Child(title, "Particle");
        controller.particle.SetActive(false);
        controller.treeRenderer = Child(title, "Tree", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        controller.treeRenderer.animationSet = TreeAnimation();

        GameObject canvas = Child(title, "Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(UIRoot));
        controller.hud = canvas.GetComponent<CanvasGroup>();
        GameObject menu = Child(canvas, "Menu", typeof(RectTransform), typeof(CanvasGroup));
        controller.interactableHud = menu.GetComponent<CanvasGroup>();
        var titleMenu = ClosedPanel<UIBase>(menu, "TitleMenu");
        controller.defaultPanel = titleMenu;
        Button start = Button(titleMenu.gameObject, "StartButton", titleMenu.Close);
        if (NetworkManager.singleton) UnityEventTools.AddPersistentListener(start.onClick, NetworkManager.singleton.StartHost);
        titleMenu.defaultSelectable = start.gameObject;
        Button(titleMenu.gameObject, "ProfilesButton", SaveProfilePanel(menu).Open);

        controller.languagePanel = LanguagePanel(canvas);
        var data = ClosedPanel<UI_DataAgreementPanel>(canvas, "DataAgreementPanel");
        Button(data.gameObject, "AgreeButton", data.Agree);
        Button(data.gameObject, "DeclineButton", data.Decline);
        controller.dataPanel = data;
        var earlyAccess = ClosedPanel<UI_EAScreen>(canvas, "EAScreen");
        Button(earlyAccess.gameObject, "NeverShowAgainButton", earlyAccess.NeverShowAgain);
        Button(earlyAccess.gameObject, "CloseButton", earlyAccess.Close);
        controller.eaScreen = earlyAccess;
        controller.cloudSaveComparePanel = CloudSaveComparer(canvas);
        title.SetActive(true);
    }

    /// <summary>
    /// The tree's states (blank art): it waits in IDLE, grows in CHANGE, whose first frame starts the title's fade-in
    /// (TreeGrowAnimation, after which the menu takes clicks), and loops after.
    /// </summary>
    static AnimationSet TreeAnimation()
    {
        var set = ScriptableObject.CreateInstance<AnimationSet>();
        foreach (string state in new[] { "IDLE", "CHANGE", "CHANGE2", "LOOP" })
            set.sprites.Add(new AnimationSet.StateInfo { state = state, repeat = state == "IDLE" || state == "LOOP" });
        var grow = new AnimationSet.StateInfo.FrameEvent { frame = 0 };
        grow.events.Add(new AnimationSet.StateInfo.Event { componentName = nameof(TitleSceneUIControlnitializer), methodName = nameof(TitleSceneUIControlnitializer.TreeGrowAnimation) });
        set.sprites[1].frameEvents.Add(grow);
        return set;
    }

    /// <summary>The save profile panel: a button a slot (its click chooses the slot) with its summary and delete button.</summary>
    static UI_SaveProfilePanel SaveProfilePanel(GameObject parent)
    {
        var panel = ClosedPanel<UI_SaveProfilePanel>(parent, "SaveProfilePanel");
        foreach (string slot in ProfileSlots)
        {
            Button click = Button(panel.gameObject, slot, null);
            var button = click.gameObject.AddComponent<UI_SaveProfileButton>();
            button.slotName = slot;
            button.parentPanel = panel;
            button.profileInfoText = Text(button.gameObject, "Info");
            button.selectedImage = Img(button.gameObject, "Selected");
            button.deleteButton = Button(button.gameObject, "DeleteButton", button.DeleteProfile).gameObject;
            UnityEventTools.AddPersistentListener(click.onClick, button.SelectProfile);
            panel.profileButtons.Add(button);
        }
        Button(panel.gameObject, "CloseButton", panel.Close);
        return panel;
    }

    /// <summary>The cloud save comparer: the two saves' dates and summaries, and a button to keep each.</summary>
    static UI_CloudSaveComparer CloudSaveComparer(GameObject parent)
    {
        var panel = ClosedPanel<UI_CloudSaveComparer>(parent, "CloudSaveComparer");
        GameObject go = panel.gameObject;
        panel.fileNameText = Text(go, "FileName");
        panel.localSaveFileLastModifiedText = Text(go, "LocalLastModified");
        panel.cloudSaveFileLastModifiedText = Text(go, "CloudLastModified");
        panel.localSaveFileText = Text(go, "LocalSave");
        panel.cloudSaveFileText = Text(go, "CloudSave");
        Button(go, "LocalButton", panel.OnClickLocakButton);
        Button(go, "CloudButton", panel.OnClickCloudButton);
        return panel;
    }
}
