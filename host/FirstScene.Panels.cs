// The start: the first scene built in code (see FirstScene.cs): the UI manager's pooled pieces (speech bubbles, the guard
// arc, the area warnings monsters show), its cancel key, and the HUD panels the fights reach (game over, boss, letterbox,
// pause, battle alert).
using System.Collections.Generic;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>The UI manager's pooling prefabs and cancel action, and the HUD's fight panels, closed at the start.</summary>
    static void Panels(UIManager manager, GameObject hud, InputActionAsset actions)
    {
        var pooling = (List<UI_ObjectPoolable>)typeof(UIManager)
            .GetField("poolingPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(manager);
        pooling.Add(SpeechBubble<UI_SpeechBubble>());
        pooling.Add(SpeechBubble<UI_SpeechBubble_Tree>());
        pooling.Add(SpeechBubble<UI_SpeechBubble_Askard>());
        var arc = Pooled<UI_ShieldDefenseRange>();
        arc.l = Img(arc.gameObject, "L");
        arc.r = Img(arc.gameObject, "R");
        pooling.Add(arc);
        // The circle and the ellipse play their end on the area's animator.
        var circle = AreaWarning<UI_AOEWarning_Circle>();
        circle.animator = circle.areaImage.gameObject.AddComponent<Animator2D_UI>();
        pooling.Add(circle);
        var ellipse = AreaWarning<UI_AOEWarning_Ellipse>();
        ellipse.animator = ellipse.areaImage.gameObject.AddComponent<Animator2D_UI>();
        pooling.Add(ellipse);
        pooling.Add(AreaWarning<UI_AOEWarning_Rectangle>());
        pooling.Add(AreaWarning<UI_AOEWarning_RangeAttackLine>());
        pooling.Add(Arc<UI_AOEWarning_PantherArc>());
        pooling.Add(Arc<UI_AOEWarning_BigBombArc>());
        var laser = Pooled<UI_AOEWarning_AskardLaser>();
        laser.canvasGroup = laser.GetComponent<CanvasGroup>();
        laser.circleImage = Img(laser.gameObject, "Circle");
        pooling.Add(laser);
        var lines = Pooled<UI_AOEWarning_MeleeAttackLine>();
        (lines.leftLineImage, lines.leftLineImage_Sub, lines.rightLineImage, lines.rightLineImage_Sub) =
            (Img(lines.gameObject, "Left"), Img(lines.gameObject, "LeftSub"), Img(lines.gameObject, "Right"), Img(lines.gameObject, "RightSub"));
        pooling.Add(lines);
        var windmill = Pooled<UI_AOEWarning_MeleeAttackLine_Windmill>();
        GameObject mill = windmill.gameObject;
        (windmill.leftLineImage, windmill.leftLineImage_Sub, windmill.rightLineImage, windmill.rightLineImage_Sub) =
            (Img(mill, "Left"), Img(mill, "LeftSub"), Img(mill, "Right"), Img(mill, "RightSub"));
        (windmill.topLineImage, windmill.topLineImage_Sub, windmill.bottomLineImage, windmill.bottomLineImage_Sub) =
            (Img(mill, "Top"), Img(mill, "TopSub"), Img(mill, "Bottom"), Img(mill, "BottomSub"));
        pooling.Add(windmill);

        // Esc (the UI map's cancel) closes the UI on top, or opens the pause panel when none is open.
        typeof(UIManager).GetField("cancelAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(manager, InputActionReference.Create(actions.FindActionMap("UI").FindAction("Cancel")));

        GameOverLabel(hud);
        GameOverPanels(hud);
        Child(hud, "BossPanel", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_BossPanel)).SetActive(false);
        var letterBox = Child(hud, "EventLetterBox", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_EventLetterBox)).GetComponent<UI_EventLetterBox>();
        letterBox.canvasGroup = letterBox.GetComponent<CanvasGroup>();
        letterBox.topImage = Img(letterBox.gameObject, "Top");
        letterBox.bottomImage = Img(letterBox.gameObject, "Bottom");
        letterBox.gameObject.SetActive(false);
        PausePanel(hud);
        var alert = Child(hud, "BattleAlert", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_BattleAlert)).GetComponent<UI_BattleAlert>();
        alert.alertText = Text(alert.gameObject, "Alert");
        alert.gameObject.SetActive(false);
    }

    /// <summary>
    /// The label a game over shows: the run's result (title by victory type, the player's image, place, time, level,
    /// the sapphires counted up, the hard mode stage), the restart button, the statistics, tree shop and hard mode
    /// buttons, and the HUD menu buttons to the panels; it holds the control and stays until the run restarts.
    /// </summary>
    /// <summary>
    /// The panels the game over label's buttons open: the run's damage statistics (a bar a damage source, this floor's
    /// or all floors', chosen by two buttons) and the hard mode's shards in effect.
    /// </summary>
    static void GameOverPanels(GameObject hud)
    {
        var stats = Panel<UI_DamageStatsUI>(hud, "DamageStats");
        GameObject go = stats.gameObject;
        stats.dealZone = Rect(go, "Deals");
        var deal = EngineLoop.CreatePrefab("DealLabel", typeof(RectTransform), typeof(UI_GameOver_DealLabel)).GetComponent<UI_GameOver_DealLabel>();
        (deal.nameText, deal.damageValueText) = (Text(deal.gameObject, "Name"), Text(deal.gameObject, "Value"));
        (deal.iconImage, deal.dealRatioImage) = (Img(deal.gameObject, "Icon"), Img(deal.gameObject, "Ratio"));
        stats.dealLabelPrefab = deal;
        stats.receivedDamageTitleText = Text(go, "ReceivedTitle");
        stats.totalReceivedDamageTitleText = Text(go, "TotalTitle");
        stats.receivedDamageValueText = Text(go, "ReceivedValue");
        stats.totalDealDamageValueText = Text(go, "TotalValue");
        stats.currentLocationSelected = Rect(Button(go, "CurrentLocationButton", stats.CurrentLocationDamageButtonClick).gameObject, "Selected").gameObject;
        stats.allLocationSelected = Rect(Button(go, "AllLocationButton", stats.AllLocationDamageButtonClick).gameObject, "Selected").gameObject;

        var hardMode = Panel<UI_HardModeInfoPanel>(hud, "HardModeInfo");
        hardMode.hardModeStageText = Text(hardMode.gameObject, "Stage");
        hardMode.hardModeEffectText = Text(hardMode.gameObject, "Effects");
    }

    static void GameOverLabel(GameObject hud)
    {
        var label = Panel<UI_GameOverLabel>(hud, "GameOverLabel");
        GameObject go = label.gameObject;
        label.canCloseControlWithESC = false;
        label.canvasGroup = label.GetComponent<CanvasGroup>();
        label.button = Button(go, "RestartButton", label.ClickRestartButton);
        label.leaveButtonText = Text(label.button.gameObject, "Text");
        label.statisticsButton = Button(go, "StatisticsButton", label.ToggleStatistics).gameObject;
        label.treeShopButton = Button(go, "TreeShopButton", label.TreeShop).gameObject;
        label.hardModeInfoButton = Button(go, "HardModeInfoButton", label.OpenHardModeInfoPanel).gameObject;
        label.titleLabel_Defeat = Rect(go, "Defeat");
        label.titleLabel_Defeat2 = Rect(go, "Defeat2");
        label.titleLabel_Clear = Rect(go, "Clear");
        label.titleLabel_Clear2 = Rect(go, "Clear2");
        label.titleLabel_Clear3 = Rect(go, "Clear3");
        label.playerImage = Img(go, "Player");
        label.sapphireAnimationEarnedObjects = new[] { Rect(go, "EarnedSapphire") };
        label.sapphireAnimationValueText = Text(go, "SapphireValue");
        label.levelAnimationValueText = Text(go, "EarnedValue");
        label.addedSapphireValueText = Text(go, "AddedSapphire");
        label.placeNameText = Text(go, "Place");
        label.timeText = Text(go, "Time");
        label.levelText = Text(go, "Level");
        label.hardModeInfo = Rect(go, "HardModeInfo").gameObject;
        label.hardModeClearIcon = Img(label.hardModeInfo, "ClearIcon").gameObject;
        label.hardModeStageText = Text(label.hardModeInfo, "Stage");

        // The HUD menu's buttons on the label, to the panels the keys open too (the passive one shows once unlocked).
        label.hudButtons = HudMenu(go, hud, "HUDButtons");
    }

    /// <summary>The pause panel Esc opens: its animator, the star, the hard mode info, give up, title and desktop buttons (the lobby's in Online).</summary>
    static void PausePanel(GameObject hud)
    {
        var pause = Panel<UI_PausePanel>(hud, "PausePanel");
        GameObject go = pause.gameObject;
        pause.animator = go.AddComponent<Animator>();
        pause.starImage = Img(go, "Star");
        pause.hardModeInfoButton = Button(go, "HardModeInfoButton", hud.GetComponentInChildren<UI_HardModeInfoPanel>(true).Open).gameObject;
        pause.giveupButton = Button(go, "GiveupButton", pause.Giveup).gameObject;
        Button(go, "TitleButton", pause.GoToTitle);
        Button(go, "DesktopButton", pause.GoToDesktop);
    }

    /// <summary>A button; its click calls the handler given (a persistent listener, as the editor wires it).</summary>
    static T Pooled<T>() where T : UI_ObjectPoolable
    {
        return EngineLoop.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup), typeof(T)).GetComponent<T>();
    }

    /// <summary>A speech bubble: its talk box, the wrapper laid out around the name and the typed text, its point and despawn guide.</summary>
    static T SpeechBubble<T>() where T : UI_SpeechBubble
    {
        T bubble = Pooled<T>();
        bubble.talkboxRoot = Rect(bubble.gameObject, "Talkbox");
        GameObject wrapper = Child(bubble.talkboxRoot.gameObject, "Wrapper", typeof(RectTransform), typeof(CanvasGroup), typeof(VerticalLayoutGroup));
        bubble.wrapper = wrapper.GetComponent<RectTransform>();
        bubble.wrapperCanvasGroup = wrapper.GetComponent<CanvasGroup>();
        bubble.wrapperLayoutGroup = wrapper.GetComponent<VerticalLayoutGroup>();
        bubble.nameText = Text(wrapper, "Name");
        bubble.talkingText = Text(wrapper, "Talking");
        bubble.talkingText.gameObject.AddComponent<TypewriterCore>();
        bubble.point = Rect(bubble.talkboxRoot.gameObject, "Point");
        bubble.despawnGuide = Rect(bubble.talkboxRoot.gameObject, "DespawnGuide");
        return bubble;
    }

    /// <summary>An area warning: its area image.</summary>
    static T AreaWarning<T>() where T : UI_AOEWarning
    {
        T warning = Pooled<T>();
        warning.areaImage = Img(warning.gameObject, "Area");
        return warning;
    }

    /// <summary>An arc warning: its canvas group (the one its fade reads), the arc and the line that grows in its parent.</summary>
    static T Arc<T>() where T : UI_AOEWarning_PantherArc
    {
        T arc = Pooled<T>();
        arc.canvasGroup = arc.GetComponent<CanvasGroup>();
        arc.arcImage = Img(arc.gameObject, "Arc");
        arc.lineParent = Rect(arc.gameObject, "LineParent");
        arc.lineImage = Img(arc.lineParent.gameObject, "Line");
        return arc;
    }
}
