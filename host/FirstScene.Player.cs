// The start: the first scene built in code (see FirstScene.cs): the player prefab with its parts, and the first floor's prefab.
using Mirror;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class FirstScene
{
    /// <summary>
    /// The floor a chapter starts on by default (RaceEntity.startingFloorName "TheRabbittown"), among the network
    /// manager's spawn prefabs: a designed floor whose one prop is its starting point (DungeonCustomSpawnPoint's default
    /// id "STARTINGPOINT", RaceEntity.startingSpawnPoint's default), and the town's boards whose E opens the lobby and
    /// workshop panels.
    /// </summary>
    static GameObject FirstFloorPrefab()
    {
        GameObject floor = EngineLoop.CreatePrefab("TheRabbittown", typeof(NetworkIdentity), typeof(FullyDesignedFloorGenerator));
        GameObject start = Child(floor, "StartingPoint", typeof(DungeonCustomSpawnPoint));
        start.transform.localPosition = new Vector3(3f, 2f, 0f);
        floor.GetComponent<FullyDesignedFloorGenerator>().props.Add(start);
        floor.GetComponent<FullyDesignedFloorGenerator>().floorNodePrefab = FloorNode();
        Board<UI_MultiplayerPanel>(floor, "LobbyBoard", new Vector3(-3f, 2f, 0f));
        Board<UI_SteamWorkshopPanel>(floor, "WorkshopBoard", new Vector3(9f, 2f, 0f));
        // The prologue's lobby stage (src/Resources/Stage/PrologueLobby.json) names it as its first floor by this path.
        Resources.Register("TheRabbittown", floor);
        return floor;
    }

    /// <summary>A town prop whose E (its Interactable's event, a persistent call) opens the HUD's panel of that type.</summary>
    static void Board<T>(GameObject floor, string name, Vector3 position) where T : UIBase
    {
        GameObject board = Child(floor, name, typeof(BoxCollider2D), typeof(Interactable), typeof(PanelOpener<T>));
        board.transform.localPosition = position;
        UnityEventTools.AddVoidPersistentListener(board.GetComponent<Interactable>().DoInteraction, board.GetComponent<PanelOpener<T>>().Open);
    }

    static GameObject PlayerPrefab()
    {
        GameObject player = EngineLoop.CreatePrefab("Player",
            typeof(NetworkIdentity), typeof(NetworkTransformReliable), typeof(NetworkPlayer), typeof(PlayerSpawner), typeof(PlayerAvatar), typeof(GridInventory),
            typeof(PlayerLocalDataStorage), typeof(LevelController), typeof(SkillController), typeof(WeaponControllerSimple),
            typeof(WeaponSkillController), typeof(QuestController), typeof(ItemController), typeof(IntegratedActionController),
            typeof(FarmAbilityController), typeof(MiracleController), typeof(TreeShopItemStorage), typeof(PocketDimensionItemStorage),
            typeof(CircleCollider2D), typeof(TopdownRigidbody), typeof(Rigidbody2D), typeof(CharacterDash), typeof(TopdownActorRenderingMetadata), typeof(LoreController));
        player.GetComponent<NetworkPlayer>().playerSpawner = player.GetComponent<PlayerSpawner>();
        player.GetComponent<PlayerAvatar>().Inventory = player.GetComponent<GridInventory>();
        // The hitbox on the world's first layer: melee swings and bullets hurt only hitboxes.
        GameObject hitbox = Child(player, "Hitbox", typeof(CircleCollider2D), typeof(Hitbox));
        hitbox.layer = LayerMask.NameToLayer("TopdownWorld_1F");
        hitbox.GetComponent<CircleCollider2D>().radius = 0.4f;
        hitbox.GetComponent<Hitbox>().combatBehaviour = player.GetComponent<PlayerAvatar>();
        // A cast's hit names the body's Rigidbody2D (the root): the casts read the hitbox there. The root's own collider
        // only shapes its movement (TopdownRigidbody), off: a query meets the unit once, at its hitbox child.
        player.AddComponent<Hitbox>().combatBehaviour = player.GetComponent<PlayerAvatar>();
        player.GetComponent<CircleCollider2D>().enabled = false;
        // A guard raised less than 0.1 s before a hit guards it perfectly (half the MP).
        player.GetComponent<PlayerAvatar>().perfectGuardTime = 0.1f;
        // The player is in battle while a foe stands near.
        player.AddComponent<PlayerBattleChecker>();
        // Where the spells' circles are drawn and their magic starts.
        player.GetComponent<SkillController>().castPoint = Child(player, "CastPoint").transform;
        // The players' side in the faction table (src/Resources/Faction/Player.json).
        player.GetComponent<PlayerAvatar>().defaultFaction = Resources.Load<Faction>("Faction/Player");
        var actor = player.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = Child(player, "Body", typeof(SpriteRenderer)).transform;
        actor.bodyRenderer = actor.body.GetComponent<SpriteRenderer>();
        // The body's silhouette tinted by the faction as the others see it.
        player.GetComponent<PlayerAvatar>().stencilSolidColor = Child(actor.body.gameObject, "StencilSolidColor", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();

        player.GetComponent<ItemController>().itemRenderer = Child(player, "WieldedItem", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        player.GetComponent<ItemController>().animator = actor.body.gameObject.AddComponent<Animator>();

        // The shoulders the weapons hang on and swing from (WeaponControllerSimple aims them at the cursor).
        var weapons = player.GetComponent<WeaponControllerSimple>();
        weapons.animator = actor.body.GetComponent<Animator>();
        WeaponAnimation(weapons);
        weapons.shoulder = Shoulder(player, "Shoulder");
        weapons.subShoulder = Shoulder(player, "SubShoulder");
        weapons.mainWeaponParent = weapons.shoulder.swingPoint;
        weapons.subWeaponParent = weapons.subShoulder.swingPoint;
        // The held item (a potion being drunk) follows the shoulder.
        player.GetComponent<ItemController>().itemContainer = Child(weapons.shoulder.gameObject, "ItemContainer").transform;

        var storage = player.GetComponent<PlayerLocalDataStorage>();
        var mouseCursor = EngineLoop.CreatePrefab("MouseCursor", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI), typeof(MultiplayerMouseCursor)).GetComponent<MultiplayerMouseCursor>();
        mouseCursor.animator = mouseCursor.GetComponent<Animator2D_UI>();
        mouseCursor.rectTransform = mouseCursor.GetComponent<RectTransform>();
        storage.clientCursorPrefab = mouseCursor;
        storage.thingLoopFxPrefab = EngineLoop.CreatePrefab("ThingLoopFx");

        var spawner = player.GetComponent<PlayerSpawner>();
        // The trigger on its own layer that the props within reach register through (Interactable.OnTriggerEnter2D).
        GameObject checker = EngineLoop.CreatePrefab("InteractableChecker", typeof(CircleCollider2D), typeof(InteractableChecker));
        checker.layer = LayerMask.NameToLayer("InteractableChecker");
        checker.GetComponent<CircleCollider2D>().isTrigger = true;
        checker.GetComponent<CircleCollider2D>().radius = 0.75f;
        spawner.interactableCheckerPrefab = checker.GetComponent<InteractableChecker>();
        spawner.hpBarPrefab = MultiplayerHPBar();
        spawner.worldUserNamePrefab = EngineLoop.CreatePrefab("WorldUserName", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var cursor = EngineLoop.CreatePrefab("MultiplayerCursor", typeof(SpriteRenderer), typeof(MultiplayerCursor_Transform)).GetComponent<MultiplayerCursor_Transform>();
        cursor.image = cursor.GetComponent<SpriteRenderer>();
        cursor.playerCursorByIdx = BlankSprites(4);
        spawner.cursorPrefab = cursor;
        var ping = EngineLoop.CreatePrefab("MultiplayerPing", typeof(SpriteRenderer), typeof(MultiplayerPing)).GetComponent<MultiplayerPing>();
        ping.spriteRenderer = ping.GetComponent<SpriteRenderer>();
        ping.playerCursorByIdx = BlankSprites(4);
        spawner.multiplayerPingPrefab = ping;
        return player;
    }

    static WeaponShoulder Shoulder(GameObject player, string name)
    {
        var shoulder = Child(player, name, typeof(WeaponShoulder)).GetComponent<WeaponShoulder>();
        shoulder.swingPoint = Child(shoulder.gameObject, "SwingPoint").transform;
        return shoulder;
    }
}

/// <summary>A town prop's part: opens the HUD's panel of type T, which the floor, a prefab of its own, cannot reference.</summary>
class PanelOpener<T> : MonoBehaviour where T : UIBase
{
    public void Open() => UIManager.Instance.GetElement<T>().Open();
}
