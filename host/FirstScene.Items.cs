// The start: the first scene built in code (see FirstScene.cs): the items' parts the game's code loads by name (an item
// lying on the ground, which E picks up), the viewer's item icons, the box asking
// how many of a stack to throw, and the game's UI actions beside the event system's UI module (the inventory's throw,
// rotate and engrave keys, tab paging, scroll, detail tooltip).
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

static partial class FirstScene
{
    static void ItemParts(GameObject root, GameObject hud, InputActionAsset actions)
    {
        // An item lying on the ground (dropped, thrown, a broken prop's): its icon floats over the ground, E next to it picks it up.
        GameObject loot = EngineLoop.CreatePrefab("LootableItem", typeof(NetworkIdentity), typeof(CircleCollider2D),
            typeof(Interactable), typeof(Item));
        loot.GetComponent<CircleCollider2D>().radius = 0.25f;
        loot.GetComponent<Item>().iconRenderer = Child(loot, "Icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        Resources.Register("LootableItem", loot);

        // The viewer of a chest's or a safe's items: an icon an item, whose button takes a safe's item.
        var viewer = hud.GetComponentInChildren<UI_InventoryViewer>(true);
        viewer.itemIconContainer = Rect(viewer.gameObject, "Items");
        viewer.itemIconPrefab = EngineLoop.CreatePrefab("ItemIcon", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton)).GetComponent<Image>();

        // The box asking how many of a stack to throw: its text, the number's field with its - and + buttons, yes and no.
        var number = Panel<UI_MessageBox_Number>(hud, "MessageBox_Number");
        number.text = Text(number.gameObject, "Text");
        number.input = Child(number.gameObject, "Input", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        number.input.textComponent = Text(number.input.gameObject, "Text");
        Button(number.gameObject, "SubButton", number.SubValue);
        Button(number.gameObject, "AddButton", number.AddValue);
        number.yesButton = Button(number.gameObject, "YesButton", null);
        number.noButton = Button(number.gameObject, "NoButton", null);

        UIActions(root.GetComponentInChildren<InputSystemUIInputModule>(true).gameObject.AddComponent<UIInputModule>(), actions.FindActionMap("UI"));
    }

    /// <summary>
    /// The game's UI actions, in the UI map with their default keys (the gamepad's shoulder and stick have no keyboard
    /// binding): Z/X page the tabs, Q throws the selected item, R turns it, G held engraves a tablet, left Alt shows
    /// a tooltip's details.
    /// </summary>
    static void UIActions(UIInputModule module, InputActionMap ui)
    {
        module.prevTabAction = InputActionReference.Create(ui.AddAction("PrevTab", "<Keyboard>/z"));
        module.nextTabAction = InputActionReference.Create(ui.AddAction("NextTab", "<Keyboard>/x"));
        module.prevTabUIAction = InputActionReference.Create(ui.AddAction("PrevTabUI", "<Gamepad>/leftShoulder"));
        module.nextTabUIAction = InputActionReference.Create(ui.AddAction("NextTabUI", "<Gamepad>/rightShoulder"));
        module.throwItemControlAction = InputActionReference.Create(ui.AddAction("ThrowItem", "<Keyboard>/q"));
        module.rotateItemControlAction = InputActionReference.Create(ui.AddAction("RotateItem", "<Keyboard>/r"));
        module.engraveTabletAction = InputActionReference.Create(ui.AddAction("EngraveTablet", "<Keyboard>/g"));
        module.rightStickScrollAction = InputActionReference.Create(ui.AddAction("RightStickScroll", "<Gamepad>/rightStick"));
        module.showDetailTooltipAction = InputActionReference.Create(ui.AddAction("ShowDetailTooltip", "<Keyboard>/leftAlt"));
    }
}
