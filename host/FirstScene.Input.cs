// The start: the first scene built in code (see FirstScene.cs): the input actions asset and the Player map's keys routed to the input controller.
using System;
using UnityEngine;
using UnityEngine.InputSystem;

static partial class FirstScene
{
    /// <summary>The input actions asset: the four maps the game looks up, with the player's actions and the ones its UI modules read.</summary>
    static InputActionAsset InputActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "Controls";
        PlayerActions(asset.AddActionMap("Player"));
        InputActionMap ui = asset.AddActionMap("UI");
        ui.AddAction("Navigate", "<Keyboard>/upArrow");
        ui.AddAction("Submit", "<Keyboard>/enter");
        ui.AddAction("MiddleClick", "<Mouse>/middleButton");
        ui.AddAction("Cancel", "<Keyboard>/escape");
        asset.AddActionMap("Magic_Joystick");
        asset.AddActionMap("Magic_Keyboard");
        return asset;
    }

    /// <summary>
    /// The Player map: each action with its default keyboard/mouse binding, its performed and canceled callbacks sent to
    /// the scene's PlayerInputController, as the PlayerInput's Unity Events are set (the gamepad's J casts have no keyboard
    /// binding): a press calls its handler once (performed), a release once (canceled).
    /// </summary>
    static void PlayerActions(InputActionMap player)
    {
        Route(player, "Move", null, (c, x) => c.HandleOnMove(x))
            .AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        Route(player, "Aim", "<Mouse>/position", (c, x) => c.HandleOnAim(x));
        Route(player, "Dash", "<Keyboard>/space", (c, x) => c.HandleOnDash(x));
        Route(player, "Fire", "<Mouse>/leftButton", (c, x) => c.HandleOnFire(x));
        Route(player, "SubFire", "<Mouse>/rightButton", (c, x) => c.HandleOnSubFire(x));
        Route(player, "Ping", "<Mouse>/middleButton", (c, x) => c.HandleOnPing(x));
        Route(player, "Reload", "<Keyboard>/r", (c, x) => c.HandleOnReload(x));
        Route(player, "ActivateCastMode", "<Keyboard>/leftShift", (c, x) => c.HandleOnActivateCastMode(x));
        Route(player, "QuickCast1", "<Keyboard>/1", (c, x) => c.HandleOnQuickCast1(x));
        Route(player, "QuickCast2", "<Keyboard>/2", (c, x) => c.HandleOnQuickCast2(x));
        Route(player, "QuickCast3", "<Keyboard>/3", (c, x) => c.HandleOnQuickCast3(x));
        Route(player, "QuickCast4", "<Keyboard>/4", (c, x) => c.HandleOnQuickCast4(x));
        Route(player, "QuickCast5", "<Keyboard>/5", (c, x) => c.HandleOnQuickCast5(x));
        Route(player, "QuickCast6", "<Keyboard>/6", (c, x) => c.HandleOnQuickCast6(x));
        Route(player, "QuickCast7", "<Keyboard>/7", (c, x) => c.HandleOnQuickCast7(x));
        Route(player, "QuickCast8", "<Keyboard>/8", (c, x) => c.HandleOnQuickCast8(x));
        Route(player, "UseItem", "<Keyboard>/f", (c, x) => c.HandleOnUseItem(x));
        Route(player, "SelectNextQuickSlotItem", "<Mouse>/scroll/y", (c, x) => c.HandleOnSelectNextQuickSlotItem(x));
        Route(player, "Interactive", "<Keyboard>/e", (c, x) => c.HandleOnInteractive(x));
        Route(player, "Submit", "<Keyboard>/enter", (c, x) => c.HandleOnSubmit(x));
        Route(player, "Click", "<Mouse>/leftButton", (c, x) => c.HandleOnClick(x));
        Route(player, "Chat", "<Keyboard>/t", (c, x) => c.HandleChat(x));
        Route(player, "OpenCharacterStatusPanel", "<Keyboard>/tab", (c, x) => c.HandleOnOpenCharacterStatusPanel(x));
        Route(player, "OpenStatsPanel", "<Keyboard>/c", (c, x) => c.HandleOpenStatsPanel(x));
        Route(player, "OpenPassivePanel", "<Keyboard>/p", (c, x) => c.HandleOpenPassivePanel(x));
        Route(player, "OpenLevelUpPanel", "<Keyboard>/l", (c, x) => c.HandleOpenLevelUpPanel(x));
        Route(player, "OpenDevCommandPanel", "<Keyboard>/backquote", (c, x) => c.HandleOnOpenDevCommandPanel(x));
        Route(player, "OpenMapPanel", "<Keyboard>/m", (c, x) => c.HandleOnOpenMapPanel(x));
    }

    /// <summary>
    /// An action whose callbacks go to the scene's PlayerInputController: the live copy of the prefab's, which a
    /// serialized listener's target becomes on Instantiate.
    /// </summary>
    static InputAction Route(InputActionMap map, string name, string binding, Action<PlayerInputController, InputAction.CallbackContext> handler)
    {
        InputAction action = map.AddAction(name, binding);
        Action<InputAction.CallbackContext> call = context =>
        {
            if (PlayerInputController.Instance) handler(PlayerInputController.Instance, context);
        };
        action.performed += call;
        action.canceled += call;
        return action;
    }
}
