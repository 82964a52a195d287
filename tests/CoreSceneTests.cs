using System.Linq;
using Mirror;
using Pathfinding;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The first scene's core parts as a player meets them (FirstSceneTest): the interact key, the player's hitbox and
// starting stats, combat's prefabs and named effects, the pathfinding graph, the day.
public class CoreSceneTests : FirstSceneTest
{
    /// <summary>A hit of the player on the unit (a swing's or a bullet's: the player's own need the Animator's events).</summary>
    static EApplyDamageResult Hit(PlayerAvatar player, UnitAvatar unit, float damage, bool stun = false)
    {
        DamageInstance hit = DamageInstance.GetDamage(player, "Test", unit.transform.position, player.GetHostileFactionLayers(), damage,
            EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.right);
        hit.stun = stun;
        return unit.ApplyDamage(hit);
    }

    // E next to a weapon stand: the player's interaction trigger finds the stand and the player takes its weapon, which
    // the save keeps as the weapon to start the next run with.
    [Fact]
    public void ETakesTheWeaponOfTheStandNextToThePlayer()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var stand = new GameObject("WeaponStand", typeof(BoxCollider2D), typeof(TownWeaponStand)).GetComponent<TownWeaponStand>();
        stand.weapon = AnimationAndInputTests.Weapon(typeof(WeaponSimple_GreatSword), EWeaponType.GreatSword);
        stand.transform.position = player.transform.position + Vector3.right;
        Step(2);

        Interact();
        WeaponSimple weapon = player.GetComponent<WeaponControllerSimple>().currentWeapon;
        Assert.NotNull(weapon);
        Assert.Equal(7, weapon.entityId);
        Assert.Equal(7, SaveManager.Current.GetInt("StartingWeaponID", 0));
        Assert.Empty(Exceptions);
    }

    // A knight demon a few steps away walks up to the player and its swing hurts the player through the player's hitbox.
    [Fact]
    public void AMonstersSwingHurtsThePlayer()
    {
        PlayerAvatar player = StartOnFirstFloor();
        GameObject go = Monster("KnightDemon", (Vector2)player.transform.position + new Vector2(6f, 0f), typeof(Unit_KnightDemon), typeof(Seeker), typeof(UnitAI_KnightDemon));
        var knight = go.GetComponent<Unit_KnightDemon>();
        knight.attack = 10;
        var claw = ScriptableObject.CreateInstance<NewWeaponFireData_MeleeAttack>();
        claw.projectilePrefab = EngineLoop.CreatePrefab("Claw", typeof(NetworkIdentity), typeof(MeleeCollision_Circle));
        knight.attackFireData = claw;
        var ai = go.GetComponent<UnitAI_KnightDemon>();
        ai.knightDemon = knight;
        ai.sightRadius = 30f;
        ai.tryAttackTimer.Ratio = 1f;

        float hp = player.hp;
        for (int i = 0; i < 300 && player.hp == hp; i++) Step();
        Assert.Equal(hp - 10, player.hp);
        Assert.True(Vector2.Distance(go.transform.position, player.transform.position) < 2f);
        Assert.Empty(Exceptions);
    }

    // A stunning hit stuns the monster under its stun effect for a second and a quarter; then the stun and its effect end.
    [Fact]
    public void AStunningHitStunsTheMonsterUnderItsStunEffect()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var monster = Monster("Slime", (Vector2)player.transform.position + Vector2.right, typeof(UnitAvatar)).GetComponent<UnitAvatar>();
        Step();

        Assert.Equal(EApplyDamageResult.Success, Hit(player, monster, 10, stun: true));
        Step();
        Assert.True(monster.isInStun);
        Assert.NotNull(monster.TopdownActor.body.GetComponentInChildren<SpriteFx>());
        Step(90);
        Assert.False(monster.isInStun);
        Assert.Null(monster.TopdownActor.body.GetComponentInChildren<SpriteFx>());
        Assert.Empty(Exceptions);
    }

    // With a charm whose direct hits always burn, the player's hit sets the monster on fire: the burn, fed by the
    // player's starting fire damage, keeps taking its hp away after the hit.
    [Fact]
    public void ABurnCharmsHitSetsTheMonsterOnFire()
    {
        PlayerAvatar player = StartOnFirstFloor();
        DataItem(305, EItemType.Charm, typeof(Charm_StatusInstance)).resourcePrefab.GetComponent<Charm_StatusInstance>().statuses =
            new[] { new Charm_StatusInstance.StatusByLevel { id = "DIRECT_ATTACK_BURN", valueByLevel = new[] { 100 } } };
        player.Inventory.AddItem(new ItemMetadata(1, 305));
        var monster = Monster("Slime", (Vector2)player.transform.position + Vector2.right, typeof(UnitAvatar)).GetComponent<UnitAvatar>();
        Step(2);

        Hit(player, monster, 10);
        Step();
        var burn = Assert.Single(Object.FindObjectsOfType<CharacterDebuff_Burn>());
        Assert.Same(monster, burn.NetworkTarget);
        float hp = monster.hp;
        Step(60);
        Assert.True(monster.hp < hp, $"{hp} -> {monster.hp}");
        Assert.Empty(Exceptions);
    }

    // A battle room spawns its phases in turn: its first monster as the room starts, the next once the first has
    // fallen, each leaving its experience and coins; the room is cleared with the last one. (An ambush room does the
    // same after its alert, which is the HUD's.)
    [Fact]
    public void ABattleRoomSpawnsItsPhasesInTurn()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var entity = ScriptableObject.CreateInstance<AvatarSpawnEntity>();
        entity.spawnTargets = new[] { MonsterPrefab("Slime", typeof(UnitAvatar), typeof(DropItemOnDie)).GetComponent<UnitAvatar>() };
        GameObject room = Object.Instantiate(EngineLoop.CreatePrefab("BattleRoom", typeof(NetworkIdentity), typeof(RandomEnemyPhaseSpawner)));
        var spawner = room.GetComponent<RandomEnemyPhaseSpawner>();
        for (int i = 0; i < 2; i++)
            spawner.spawnPhases.phases.Add(new MonsterSpawnPhase { clearType = SpawnPhaseClearType.CLEAR, spawnDatas = { new MonsterSpawnData { spawnEntity = entity } } });
        Vector2 at = player.transform.position;
        spawner.InitializeDetectArea(at - new Vector2(6f, 6f), at + new Vector2(6f, 6f));
        spawner.InitializeSpawnArea(at + new Vector2(2f, -1f), at + new Vector2(4f, 1f));
        NetworkServer.Spawn(room);

        UnitAvatar first = null, second = null;
        for (int i = 0; i < 120 && !first; i++, Step()) first = Living().FirstOrDefault();
        Assert.NotNull(first);
        Step(30);
        Assert.Single(Living());
        Hit(player, first, 500);
        for (int i = 0; i < 60 && !second; i++, Step()) second = Living().FirstOrDefault();
        Assert.NotNull(second);
        Assert.NotEmpty(Object.FindObjectsOfType<Exp>());
        Assert.NotEmpty(Object.FindObjectsOfType<Money>());
        Assert.False(spawner.isCleared);

        Hit(player, second, 500);
        Step(15);
        Assert.True(spawner.isCleared);
        Assert.Empty(Exceptions);
    }

    /// <summary>The monsters of the tests' battle room still standing.</summary>
    static UnitAvatar[] Living()
    {
        return Object.FindObjectsOfType<DropItemOnDie>().Select(d => d.GetComponent<UnitAvatar>()).Where(u => !u.IsDead).ToArray();
    }

    // E on a lever opens the floor's door: its opening animation turns the door's collider off and the pathfinding graph
    // under it is scanned again, so a path now leads through the doorway.
    [Fact]
    public void ALeverOpensTheDoorAndAPathLeadsThroughIt()
    {
        PlayerAvatar player = StartOnFirstFloor();
        var door = new GameObject("Door", typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer), typeof(DungeonDoor)).GetComponent<DungeonDoor>();
        door.gameObject.layer = LayerMask.NameToLayer("Tile");
        door.GetComponent<BoxCollider2D>().size = new Vector2(1f, 30f);
        door.transform.position = new Vector3(6f, 0f);
        door.animator = door.GetComponent<Animator2D_SpriteRenderer>();
        door.animator.animationSet = ScriptableObject.CreateInstance<AnimationSet>();
        door.animator.animationSet.sprites.Add(new AnimationSet.StateInfo { state = "IDLE" });
        var open = new AnimationSet.StateInfo { state = "OPEN", repeat = false };
        open.frameEvents.Add(new AnimationSet.StateInfo.FrameEvent { events = { new AnimationSet.StateInfo.Event { componentName = nameof(DungeonDoor), methodName = nameof(DungeonDoor.TurnOffCollider) } } });
        door.animator.animationSet.sprites.Add(open);
        var lever = new GameObject("Lever", typeof(BoxCollider2D), typeof(Interactable)).GetComponent<Interactable>();
        lever.transform.position = player.transform.position + Vector3.left;
        lever.DoInteraction.AddListener(actor => door.Open());
        // The floor as the camera's arrival scan sees it, with its door closed.
        AstarPath.active.graphs[0].Scan();
        var seeker = new GameObject("Seeker", typeof(Seeker)).GetComponent<Seeker>();
        Pathfinding.Path path = null;
        seeker.StartPath(new Vector3(3f, 0f), new Vector3(9f, 0f), p => path = p);
        Step(2);
        Assert.True(path.error);

        Interact();
        Assert.False(door.GetComponent<BoxCollider2D>().enabled);
        seeker.StartPath(new Vector3(3f, 0f), new Vector3(9f, 0f), p => path = p);
        Step(2);
        Assert.False(path.error);
        Assert.Empty(Exceptions);
    }

    // The day cycle's clock runs: the time of day the new game set moves on with the frames.
    [Fact]
    public void TheDayTurns()
    {
        StartOnFirstFloor();
        DayCycle day = GameCamera.Instance.sunAndMoon.dayCycle;
        float time = day.currentTime;
        Step(600);
        Assert.True(day.currentTime > time, $"{time} -> {day.currentTime}");
        Assert.Empty(Exceptions);
    }

    // A remote call runs as a message's handler: when the game over's RPC throws on the receiving side (here the HUD
    // has lost its game-over label), the exception is logged and the death that sent it goes on to its end.
    [Fact]
    public void AThrowingRemoteCallIsLoggedAndItsSenderGoesOn()
    {
        PlayerAvatar player = StartOnFirstFloor();
        Object.DestroyImmediate(Element<UI_GameOverLabel>().gameObject);

        player.ForceDie();
        Assert.Contains(Exceptions, e => e.Contains("NullReferenceException"));
        Assert.Equal(TopdownRigidbody.EHiddenType.Corpse, player.TopdownRigidbody.hiddenType);
    }
}
