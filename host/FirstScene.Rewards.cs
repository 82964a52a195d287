// The start: the first scene built in code (see FirstScene.cs): the reward crystal's panel (its reward elements and
// reroll button) and the hidden room's breakable trigger the floor generators load by name.
using Mirror;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    static void Rewards(GameObject hud)
    {
        // The rewards of an opened sephirite, one element each: its icon and name; its button holds it in the controller's picker.
        var panel = Panel<UI_SephiriteRewardPanel>(hud, "SephiriteRewardPanel");
        panel.elementZone = Rect(panel.gameObject, "Elements");
        var element = EngineLoop.CreatePrefab("SephiriteRewardElement", typeof(RectTransform), typeof(Image), typeof(UI_BratavexButton),
            typeof(UI_SephiriteRewardElement)).GetComponent<UI_SephiriteRewardElement>();
        element.iconImage = Img(element.gameObject, "Icon");
        element.nameText = Text(element.gameObject, "Name");
        UnityEventTools.AddPersistentListener(element.GetComponent<UI_BratavexButton>().onClick, element.Click);
        panel.elementPrefab = element;
        UI_BratavexButton reroll = Button(panel.gameObject, "RerollButton", panel.Reroll);
        panel.rerollButton = reroll.gameObject;
        panel.rerollButtonText = Text(reroll.gameObject, "Text");

        // The wall of a hidden room's passage: a direct hit breaks it (its hitbox on the world's layer).
        GameObject trigger = EngineLoop.CreatePrefab("HiddenRoomTriggerCollider", typeof(NetworkIdentity), typeof(BoxCollider2D), typeof(Hitbox),
            typeof(HiddenRoomTriggerCollider));
        trigger.layer = LayerMask.NameToLayer("TopdownWorld_1F");
        var wall = trigger.GetComponent<HiddenRoomTriggerCollider>();
        wall.boxCollider = trigger.GetComponent<BoxCollider2D>();
        trigger.GetComponent<Hitbox>().combatBehaviour = wall;
        Resources.Register("Rooms/HiddenRoomTriggerCollider", trigger);
    }
}
