using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The jobs as a player meets them: the first scene as host/ builds it (FirstScene.Build, compiled in here), the new game
// started as the title's new-game button starts it (StartHost), frames until the player stands on the first floor; then
// the keys of the scene's input actions, pressed as a keyboard would, and content made of the game's own classes. Each
// test gets a home folder of its own (the save slots and options go to the user's documents).
[Collection("Engine")]
public abstract class FirstSceneTest : IDisposable
{
    /// <summary>The side of the tests' monsters: registered before the new game sets the factions' layers, hostile to the players.</summary>
    protected const string MonsterFaction = "Monster";

    readonly string home = Path.Combine(Path.GetTempPath(), "first-scene-tests-" + Guid.NewGuid().ToString("N"));
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string oldDocuments = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");

    /// <summary>The exceptions the game's code threw inside the frames of this test (the engine logs them and goes on).</summary>
    protected readonly List<string> Exceptions = new List<string>();

    protected FirstSceneTest()
    {
        Application.logMessageReceived += OnLog;
        EngineLoop.Reset();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(home, "Documents"));
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) Exceptions.Add(condition);
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("HOME", oldHome);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", oldDocuments);
        try { Directory.Delete(home, true); } catch (IOException) { } // a background save may still be writing
    }

    protected static PlayerAvatar StartOnFirstFloor() { return StartOnFirstFloor(out _); }

    /// <summary>The first scene started as the new game does, stepped until the player's avatar stands on its first floor.</summary>
    protected static PlayerAvatar StartOnFirstFloor(out string floorGuid)
    {
        // The program's own data folders, afresh (earlier tests may point the engine elsewhere).
        Application.streamingAssetsPath = null;
        SceneManager.RegisterScene("Game", FirstScene.Build);
        SceneManager.LoadScene("Game");
        EngineLoop.Step();
        Assert.True(SaveData.Exists(SaveManager.defaultSlotName));
        var monsters = ScriptableObject.CreateInstance<Faction>();
        monsters.name = MonsterFaction;
        Resources.Register("Faction/" + MonsterFaction, monsters);
        // Earlier tests leave the databases holding their own (destroyed) assets: load the shipped data again.
        RaceDatabase.Initialize();
        CostumeDatabase.Initialize();
        ItemDatabase.Initialize();
        FactionDatabase.Initialize();
        WeaponDatabase.Initialize();

        NetworkManager.singleton.StartHost();
        PlayerAvatar avatar = null;
        floorGuid = null;
        for (int frame = 0; frame < 600 && floorGuid == null; frame++)
        {
            EngineLoop.Step();
            avatar = NetworkClient.localPlayer ? NetworkClient.localPlayer.GetComponent<PlayerAvatar>() : null;
            if (avatar && !DungeonManager.Instance.IsHostTraveling) DungeonManager.Instance.eachPlayersPosition.TryGetValue(avatar.netId, out floorGuid);
        }
        Assert.NotNull(floorGuid);
        RuntimeFactionManager.Instance.SetRelationValue(MonsterFaction, avatar.faction, -80);
        RuntimeFactionManager.Instance.SetRelationValue(avatar.faction, MonsterFaction, -80);
        return avatar;
    }

    /// <summary>The player quits, and the program starts again on the same home folder: the engine afresh, the first scene started again.</summary>
    protected static PlayerAvatar RestartOnFirstFloor()
    {
        Application.Quit();
        EngineLoop.Reset();
        return StartOnFirstFloor();
    }

    protected static void Step(int frames = 1)
    {
        for (int frame = 0; frame < frames; frame++) EngineLoop.Step();
    }

    /// <summary>The key or button bound to an action of the scene's Player map (the one of that name, else its first).</summary>
    protected static ButtonControl Key(string action, string control = null)
    {
        var controls = PlayerInputController.Instance.playerInput.actions.FindActionMap("Player").FindAction(action).controls;
        return (ButtonControl)controls.First(c => control == null || c.name == control);
    }

    /// <summary>Presses the action's key and steps the frame that raises its callback.</summary>
    protected static void Press(string action, string control = null)
    {
        Key(action, control).SetPressed(true);
        Step(2);
    }

    protected static void Release(string action, string control = null)
    {
        Key(action, control).SetPressed(false);
        Step(2);
    }

    /// <summary>A press, held for the frames given, and its release.</summary>
    protected static void Tap(string action, int frames = 1)
    {
        Press(action);
        Step(frames);
        Release(action);
    }

    /// <summary>A key of the scene's UI map (Esc is its Cancel, Enter its Submit), pressed for the frames given and released.</summary>
    protected static void TapUI(string action, int frames = 1)
    {
        var key = (ButtonControl)PlayerInputController.Instance.playerInput.actions.FindActionMap("UI").FindAction(action).controls.Single();
        key.SetPressed(true);
        Step(1 + frames);
        key.SetPressed(false);
        Step(2);
    }

    /// <summary>
    /// A monster as its prefab is made (movement body and collider, rendering metadata with a body and its animator, a
    /// hitbox on the world's layer) with the components given, in the monsters' faction; the server spawns a copy at the position.
    /// </summary>
    protected static GameObject Monster(string name, Vector2 position, params Type[] components)
    {
        GameObject monster = Object.Instantiate(MonsterPrefab(name, components), position, Quaternion.identity);
        NetworkServer.Spawn(monster);
        return monster;
    }

    /// <summary>The prefab Monster spawns a copy of.</summary>
    protected static GameObject MonsterPrefab(string name, params Type[] components)
    {
        GameObject prefab = EngineLoop.CreatePrefab(name, new[] { typeof(NetworkIdentity), typeof(NetworkTransformReliable), typeof(TopdownRigidbody), typeof(Rigidbody2D),
            typeof(CircleCollider2D), typeof(TopdownActorRenderingMetadata) }.Concat(components).ToArray());
        prefab.GetComponent<CircleCollider2D>().radius = 0.4f;
        var actor = prefab.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = new GameObject("Body", typeof(SpriteRenderer)).transform;
        actor.body.SetParent(prefab.transform, false);
        actor.animator = actor.body.gameObject.AddComponent<Animator2D_SpriteRenderer>();
        var unit = prefab.GetComponent<UnitAvatar>();
        unit.faction = MonsterFaction;
        unit.maxHp = 100;
        var hitbox = new GameObject("Hitbox", typeof(CircleCollider2D), typeof(Hitbox));
        hitbox.transform.SetParent(prefab.transform, false);
        hitbox.layer = LayerMask.NameToLayer("TopdownWorld_1F");
        hitbox.GetComponent<Hitbox>().combatBehaviour = unit;
        // A cast's hit names the body's Rigidbody2D (the root): the casts read the hitbox there; the root's own collider
        // (its movement's shape) is off, so a query meets the unit once.
        prefab.AddComponent<Hitbox>().combatBehaviour = unit;
        prefab.GetComponent<CircleCollider2D>().enabled = false;
        return prefab;
    }

    /// <summary>A child of the object, carrying the components given.</summary>
    protected static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        foreach (Type type in components) child.AddComponent(type);
        return child;
    }

    /// <summary>The scene's UI element of that type.</summary>
    protected static T Element<T>() where T : class => UIManager.Instance.GetElement<T>();

    /// <summary>A database's static caches, emptied so it loads the registered content (earlier tests leave theirs).</summary>
    protected static void Reload(Type database, params string[] fields)
    {
        foreach (string field in fields)
            database.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    protected static void Link(XNode.Node from, string output, XNode.Node to, string input) => from.GetOutputPort(output).Connect(to.GetInputPort(input));

    /// <summary>An item of the game's data (Resources "Item", its id), its resource prefab carrying the components given (none: no prefab); the item database is reloaded.</summary>
    protected static ItemEntity DataItem(int id, EItemType type, params Type[] components)
    {
        var item = ScriptableObject.CreateInstance<ItemEntity>();
        item.id = id;
        item.type = type;
        if (components.Length > 0) item.resourcePrefab = EngineLoop.CreatePrefab("Item_" + id, new[] { typeof(NetworkIdentity) }.Concat(components).ToArray());
        Resources.Register("Item/Item_" + id, item);
        ItemDatabase.Initialize();
        return item;
    }

    /// <summary>A charm of the game's data: an item whose resource prefab is a plain charm.</summary>
    protected static ItemEntity Charm(int id) => DataItem(id, EItemType.Charm, typeof(Charm_Basic));

    /// <summary>E, and the frames until the prop's interaction has answered.</summary>
    protected static void Interact()
    {
        Tap("Interactive");
        Step(10);
    }

    /// <summary>A prop next to the player carrying the game's classes given (and its collider).</summary>
    protected static GameObject Prop(PlayerAvatar player, params Type[] components)
    {
        var prop = new GameObject(components.Last().Name, new[] { typeof(BoxCollider2D) }.Concat(components).ToArray());
        prop.transform.position = player.transform.position + Vector3.right;
        Step(2);
        return prop;
    }

    /// <summary>A prop next to the player: its collider, its Interactable and the game's class that answers E.</summary>
    protected static T Prop<T>(PlayerAvatar player) where T : Component => Prop(player, typeof(Interactable), typeof(T)).GetComponent<T>();

    /// <summary>A miracle of the game's data (Resources "Miracle").</summary>
    protected static void Miracle(string id)
    {
        GameObject prefab = EngineLoop.CreatePrefab("Miracle" + id, typeof(Miracle));
        prefab.GetComponent<Miracle>().id = id;
        prefab.GetComponent<Miracle>().aName = new LocalizedString("Miracle_" + id);
        Resources.Register("Miracle/" + id, prefab);
    }

    /// <summary>A right click on an icon (the event system's pointer click).</summary>
    protected static void RightClick(Component icon)
    {
        ((UnityEngine.EventSystems.IPointerClickHandler)icon).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right });
        Step(2);
    }
}
