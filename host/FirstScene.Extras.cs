// The start: the first scene built in code (see FirstScene.cs): the rest of what the game's code reaches for. The weapon,
// synergy, miracle and skill tooltips (and the controller manager whose glyphs a weapon skill's command shows); the
// passive panel P and the HUD menus open; a sign's message over it, the list box, the destiny change HUD, the sapphire
// counter, the flashback screen, the hit warning, the chapter and main quest notices, the early access screen and the
// developer command line; the fanatic's flame the game loads by name.
using FMODUnity;
using Mirror;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The tooltips, panels and notices the game's code asks the UI manager for, closed at the start.</summary>
    static void Extras(GameObject root, GameObject hud, InputActionAsset actions)
    {
        // The button icons a glyph shows, by controller layout (blank: the common set only).
        var icons = ScriptableObject.CreateInstance<ControllerIconSet>();
        icons.name = "Common";
        Resources.Register("ControllerIconSet/Common", icons);
        Child(root, "ControllerManager", typeof(ControllerManager));
        WeaponTooltip(hud, actions.FindActionMap("Player"));
        var synergy = Tooltip<UI_SynergyTooltip>(hud, "SynergyTooltip");
        Parts<Image>(synergy, "categoryIcon");
        Parts<TextMeshProUGUI>(synergy, "titleText", "comboCountText", "defaultEffectText", "effectText", "dropBonusText");
        MiracleTooltip(hud);
        var skill = Tooltip<UI_SkillTooltip>(hud, "SkillTooltip");
        Parts<Image>(skill, "iconImage");
        Parts<TextMeshProUGUI>(skill, "titleText", "activeEffectText", "activeEffectHeaderText", "activeEffectValueText");

        PassivePanel(hud);

        // A sign's message stands over the sign, in the world.
        var sign = ClosedPanel<UI_SignMessage>(hud.transform.parent.Find("World").gameObject, "SignMessage");
        sign.body = Rect(sign.gameObject, "Body");
        sign.signText = Text(sign.body.gameObject, "Text");
        sign.signImage = Img(sign.body.gameObject, "Image");

        // The list box: a button a choice, copied from its origin (hidden) into the content.
        var list = Panel<UI_MessageBox_List>(hud, "MessageBox_List");
        list.text = Text(list.gameObject, "Text");
        list.content = Rect(list.gameObject, "Content");
        list.buttonOrigin = Button(list.content.gameObject, "ButtonOrigin", null);
        Text(list.buttonOrigin.gameObject, "Text");
        list.buttonOrigin.gameObject.SetActive(false);

        var destiny = ClosedPanel<UI_DestinyChangeHUD>(hud, "DestinyChangeHUD");
        destiny.titleLabel = Text(destiny.gameObject, "Title");
        destiny.contextLabel = Text(destiny.gameObject, "Context");
        destiny.destinyChangeEventSound = destiny.gameObject.AddComponent<StudioEventEmitter>();

        // The sapphires the player holds, shown once the town tree's portal is open.
        var sapphire = Child(hud, "SapphireIndicator", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_SapphireIndicator)).GetComponent<UI_SapphireIndicator>();
        sapphire.GetComponent<CanvasGroup>().alpha = 0f;
        sapphire.valueText = Text(sapphire.gameObject, "Value");

        var flashback = ClosedPanel<UI_FlashbackScreen>(hud, "FlashbackScreen");
        flashback.frameImage = Img(flashback.gameObject, "Frame");
        flashback.slot = Rect(flashback.gameObject, "Slot");
        flashback.slotCanvasGroup = flashback.slot.gameObject.AddComponent<CanvasGroup>();

        var hitWarning = ClosedPanel<UI_HitWarning>(hud, "HitWarning");
        hitWarning.hitOpenSound = hitWarning.gameObject.AddComponent<StudioEventEmitter>();
        ClosedPanel<UI_NewChapterNoti>(hud, "NewChapterNoti");
        ClosedPanel<UI_MainQuestClearNoti>(hud, "MainQuestClearNoti");
        var earlyAccess = Panel<UI_EAScreen>(hud, "EAScreen");
        Button(earlyAccess.gameObject, "NeverShowAgainButton", earlyAccess.NeverShowAgain);
        Button(earlyAccess.gameObject, "CloseButton", earlyAccess.Close);
        // The developer command line (the backquote key opens it in the fader's test mode only).
        var dev = Panel<UI_DevCommandlinePanel>(hud, "DevCommandlinePanel");
        dev.inputField = Child(dev.gameObject, "InputField", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        dev.inputField.textComponent = Text(dev.inputField.gameObject, "Text");

        // The fanatic's flame patch (FanaticFlame.Pool loads it by name): its body, ground and fire, the flame it burns
        // the units in it with; its end plays when its life is over, and despawns it.
        var flame = EngineLoop.CreatePrefab("FanaticFlame", typeof(FanaticFlame)).GetComponent<FanaticFlame>();
        flame.bodyAnimator = Child(flame.gameObject, "Body", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        flame.groundAnimator = Child(flame.gameObject, "Ground", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        flame.fxAnimator = Child(flame.gameObject, "Fx", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        flame.bodyAnimator.animationSet = ScriptableObject.CreateInstance<AnimationSet>();
        var end = new AnimationSet.StateInfo { state = "END", fps = 12, repeat = false };
        end.timeline.Add(new AnimationSet.StateInfo.SpriteKeyFrame { frameIdx = 3 });
        end.frameEvents.Add(FlameEvent(0, nameof(FanaticFlame.StartEndAnimation)));
        end.frameEvents.Add(FlameEvent(3, nameof(FanaticFlame.End)));
        flame.bodyAnimator.animationSet.sprites.Add(end);
        var burn = EngineLoop.CreatePrefab("FanaticFlameDebuff", typeof(NetworkIdentity), typeof(CharacterDebuff_FanaticFlame)).GetComponent<CharacterDebuff_FanaticFlame>();
        burn.damageFxPrefab = Fx("FanaticFlameDamageFx").gameObject;
        flame.buffPrefab = burn;
        Resources.Register("FanaticFlame", flame.gameObject);
    }

    static AnimationSet.StateInfo.FrameEvent FlameEvent(int frame, string method)
    {
        return new AnimationSet.StateInfo.FrameEvent
        {
            frame = frame,
            events = { new AnimationSet.StateInfo.Event { componentName = nameof(FanaticFlame), methodName = method } }
        };
    }

    /// <summary>
    /// The weapon tooltip: name and icon, the effects and their lines, a row a weapon skill (icon, name, description, its
    /// command as texts and the mouse buttons' glyphs), the crossbow's stats, and the keywords beside it.
    /// </summary>
    static void WeaponTooltip(GameObject hud, InputActionMap player)
    {
        var tooltip = Tooltip<UI_WeaponTooltip>(hud, "WeaponTooltip");
        GameObject go = tooltip.gameObject;
        Parts<TextMeshProUGUI>(tooltip, "weaponNameText", "effectNameLabel", "effectText", "actionNameLabel");
        Parts<Image>(tooltip, "weaponIconImage");
        tooltip.effectLines = new[] { Rect(go, "EffectLine0"), Rect(go, "EffectLine1") };
        var leftClick = InputActionReference.Create(player.FindAction("Fire"));
        var rightClick = InputActionReference.Create(player.FindAction("SubFire"));
        tooltip.actionElements = new UI_WeaponSkillTooltip[3];
        for (int i = 0; i < tooltip.actionElements.Length; i++)
        {
            var action = tooltip.actionElements[i] = Child(go, "Action" + i, typeof(RectTransform), typeof(UI_WeaponSkillTooltip)).GetComponent<UI_WeaponSkillTooltip>();
            Parts<Image>(action, "iconImage");
            Parts<TextMeshProUGUI>(action, "nameText", "contextText");
            action.commandTexts = new[] { Text(action.gameObject, "Command0"), Text(action.gameObject, "Command1") };
            action.commandGlyphs = new UI_ControllerGlyphImage[2];
            for (int g = 0; g < action.commandGlyphs.Length; g++)
            {
                action.commandGlyphs[g] = Child(action.gameObject, "Glyph" + g, typeof(RectTransform), typeof(UI_ControllerGlyphImage)).GetComponent<UI_ControllerGlyphImage>();
                action.commandGlyphs[g].glyphImages = new[] { Img(action.commandGlyphs[g].gameObject, "Image") };
                action.commandGlyphs[g].input = leftClick;
            }
            (action.lClickAction, action.rClickAction) = (leftClick, rightClick);
            action.gameObject.SetActive(false);
        }
        tooltip.crossbowInfoObject = Rect(go, "CrossbowInfo").gameObject;
        Parts<TextMeshProUGUI>(tooltip, "crossbowAmmoText", "crossbowMagazineText", "crossbowReloadText", "crossbowFireIntervalText");

        tooltip.keywordViewer = KeywordViewer(go);
    }

    /// <summary>The miracle tooltip: icon, title, categories, effect, the acquire guide, and a slot a miracle's item (up to three).</summary>
    static void MiracleTooltip(GameObject hud)
    {
        var tooltip = Tooltip<UI_MiracleTooltip>(hud, "MiracleTooltip");
        Parts<Image>(tooltip, "icon");
        Parts<TextMeshProUGUI>(tooltip, "titleText", "categoryText", "effectText");
        tooltip.fToAcquireGuide = Rect(tooltip.gameObject, "FToAcquireGuide").gameObject;
        Parts<RectTransform>(tooltip, "itemLabel", "itemIconsZone");
        for (int i = 0; i < tooltip.itemIcons.Length; i++)
            tooltip.itemIcons[i] = ItemIcon(Child(tooltip.itemIconsZone.gameObject, "ItemIcon" + i, typeof(RectTransform), typeof(UI_ItemIcon)));
    }

    /// <summary>
    /// The passive panel: the points left, the reset button, a row a passive (its head, name, points and stats, the
    /// buttons adding and taking back one or five points, the perks at 5, 10 and 20 points), the talent and dimension
    /// pocket tutorials' pages, the perk unlock sound.
    /// </summary>
    static void PassivePanel(GameObject hud)
    {
        var panel = Panel<UI_PassivePanel>(hud, "PassivePanel");
        GameObject go = panel.gameObject;
        panel.contentsZone = Rect(go, "Contents");
        panel.pointText = Text(go, "Points");
        Button(go, "ResetButton", panel.ResetPoints);
        panel.tutorialImagePrefab = TutorialPage("TalentTutorialImage");
        panel.tutorialTextPrefab = TutorialPage("TalentTutorialText");
        panel.dimensionPocketTutorialImagePrefab = new[] { TutorialPage("DimensionPocketTutorialImage") };
        panel.dimensionPocketTutorialTextPrefab = new[] { TutorialPage("DimensionPocketTutorialText") };
        panel.perkUnlockSound = go.AddComponent<StudioEventEmitter>();

        GameObject prefab = EngineLoop.CreatePrefab("PassiveElement", typeof(RectTransform), typeof(UI_PassiveElement));
        var element = prefab.GetComponent<UI_PassiveElement>();
        element.grayMaterial = new Material(Shader.Find("Sprites/Default"));
        Parts<TextMeshProUGUI>(element, "nameText", "pointText", "statText", "lv5PerkGuideText", "lv10PerkGuideText", "lv20PerkGuideText");
        Parts<Image>(element, "headImage", "labelImage", "lv5PerkBG", "lv10PerkBG", "lv20PerkBG");
        element.add1ButtonImage = PointButton(element, "Add1Button", 1);
        element.add5ButtonImage = PointButton(element, "Add5Button", 5);
        element.addMinus1ButtonImage = PointButton(element, "AddMinus1Button", -1);
        element.addMinus5ButtonImage = PointButton(element, "AddMinus5Button", -5);
        element.defaultSelectable = element.add1ButtonImage.gameObject;
        panel.prefab = element;
    }

    /// <summary>A passive row's button adding the points given (taking them back when negative).</summary>
    static Image PointButton(UI_PassiveElement element, string name, int amount)
    {
        UI_BratavexButton button = Button(element.gameObject, name, null);
        UnityEventTools.AddIntPersistentListener(button.onClick, element.AddPoint, amount);
        return button.GetComponent<Image>();
    }
}
