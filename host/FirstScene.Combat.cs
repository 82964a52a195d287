// The start: the first scene built in code (see FirstScene.cs): combat's prefabs on the CombatManager (the debuffs an
// elemental hit applies, the units' and breakable props' hp bars and the world canvas they stand on, the combo effects'
// dark cloud and flame ground, the super armor and parry overlays), the effects the game's code spawns by name, and the
// pathfinding object (its graph scanned over each floor by the game camera).
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;

static partial class FirstScene
{
    static void CombatParts(GameObject root)
    {
        var combat = root.GetComponentInChildren<CombatManager>(true);
        combat.burnDebuffPrefab = Debuff<CharacterDebuff_Burn>("BurnDebuff");
        var frostbite = Debuff<CharacterDebuff_Frostbite>("FrostbiteDebuff");
        frostbite.frostDamageFxPrefab = Fx("FrostDamageFx").gameObject;
        var freeze = Debuff<CharacterDebuff_Freeze>("FreezeDebuff");
        freeze.freezeFxSPrefab = EngineLoop.CreatePrefab("FreezeFx_S", typeof(SpriteRenderer), typeof(FreezeFx)).GetComponent<FreezeFx>();
        freeze.freezeFxMPrefab = EngineLoop.CreatePrefab("FreezeFx_M", typeof(SpriteRenderer), typeof(FreezeFx)).GetComponent<FreezeFx>();
        freeze.freezeFxLPrefab = EngineLoop.CreatePrefab("FreezeFx_L", typeof(SpriteRenderer), typeof(FreezeFx)).GetComponent<FreezeFx>();
        frostbite.freezeDebuffPrefab = freeze;
        combat.frostbiteDebuffPrefab = frostbite;
        var electric = Debuff<CharacterDebuff_Electric>("ElectricDebuff");
        electric.damageFxPrefab = Fx("ElectricDamageFx").gameObject;
        combat.electricDebuffPrefab = electric;

        // The world canvas the units' hp bars stand on (UnitAvatar.Start finds it by its singleton key).
        GameObject worldUI = Child(root, "AppWorldUI", typeof(RectTransform), typeof(Canvas), typeof(SingletonObject));
        worldUI.GetComponent<SingletonObject>().singletonGUID = "AppWorldUI";
        var hpBar = EngineLoop.CreatePrefab("UnitHPBar", typeof(RectTransform), typeof(UI_UnitHPBar)).GetComponent<UI_UnitHPBar>();
        hpBar.lostValueImage = Img(hpBar.gameObject, "LostValue");
        hpBar.valueImage = Img(hpBar.gameObject, "Value");
        combat.unitHpBarPrefab = hpBar;
        var minibossBar = EngineLoop.CreatePrefab("MinibossHPBar", typeof(RectTransform), typeof(CanvasGroup), typeof(UI_MiniBossHPBar)).GetComponent<UI_MiniBossHPBar>();
        minibossBar.canvas = minibossBar.GetComponent<CanvasGroup>();
        minibossBar.lostValueImage = Img(minibossBar.gameObject, "LostValue");
        minibossBar.valueImage = Img(minibossBar.gameObject, "Value");
        minibossBar.nameText = Child(minibossBar.gameObject, "Name", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        minibossBar.hpLostFx = Child(minibossBar.gameObject, "HPLostFx", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        minibossBar.hpLostBigFx = Child(minibossBar.gameObject, "HPLostBigFx", typeof(RectTransform), typeof(Image), typeof(Animator2D_UI)).GetComponent<Animator2D_UI>();
        minibossBar.hpLostBarFxPool = new UI_BossHPLostFx[4];
        for (int i = 0; i < minibossBar.hpLostBarFxPool.Length; i++)
        {
            minibossBar.hpLostBarFxPool[i] = Child(minibossBar.gameObject, "HPLostBarFx" + i, typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(UI_BossHPLostFx)).GetComponent<UI_BossHPLostFx>();
            minibossBar.hpLostBarFxPool[i].gameObject.SetActive(false);
        }
        combat.minibossHpBarPrefab = minibossBar;
        // The bar a breakable prop with an hp bar keeps on the World root, shown once the prop is hit.
        var propHpBar = EngineLoop.CreatePrefab("PropHPBar", typeof(RectTransform), typeof(UI_PropHPBar)).GetComponent<UI_PropHPBar>();
        propHpBar.frameImage = Img(propHpBar.gameObject, "Frame");
        propHpBar.valueImage = Img(propHpBar.gameObject, "Value");
        combat.propHpBarPrefab = propHpBar;

        // The overlays a unit wears while its super armor or parry holds (their sprite copies the body's).
        combat.superArmorFxPrefab = EngineLoop.CreatePrefab("SuperArmorFx", typeof(SpriteRenderer));
        combat.parryFxPrefab = EngineLoop.CreatePrefab("ParryFx", typeof(SpriteRenderer));

        // The combo effects' parts: the dark cloud that follows its owner, the flame ground that burns under it.
        var cloud = EngineLoop.CreatePrefab("DarkCloud", typeof(DarkCloudObject)).GetComponent<DarkCloudObject>();
        cloud.cloudRenderer = Child(cloud.gameObject, "Cloud", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<SpriteRenderer>();
        cloud.cloudAnimator = cloud.cloudRenderer.GetComponent<Animator2D_SpriteRenderer>();
        cloud.cloudLightningAnimator = Child(cloud.gameObject, "Lightning", typeof(SpriteRenderer), typeof(Animator2D_SpriteRenderer)).GetComponent<Animator2D_SpriteRenderer>();
        cloud.cloudShadow = Child(cloud.gameObject, "Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        cloud.cloudAreaEffect = Child(cloud.gameObject, "Area", typeof(VisualEffect)).GetComponent<VisualEffect>();
        cloud.cloudValueCanvas = Child(cloud.gameObject, "Value", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        cloud.cloudValueText = Child(cloud.cloudValueCanvas.gameObject, "Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        cloud.cloudValueMaxTextObj = Child(cloud.cloudValueCanvas.gameObject, "Max", typeof(RectTransform), typeof(TextMeshProUGUI));
        cloud.cloudCooldownImage = Img(cloud.cloudValueCanvas.gameObject, "Cooldown");
        cloud.thunderSoundEvent = cloud.gameObject.AddComponent<StudioEventEmitter>();
        cloud.attackSoundEvent = cloud.gameObject.AddComponent<StudioEventEmitter>();
        combat.darkCloudPrefab = cloud.gameObject;
        GameObject flameGround = EngineLoop.CreatePrefab("FlameGround", typeof(NetworkIdentity), typeof(UnitElemental_FlameGround));
        flameGround.GetComponent<UnitElemental_FlameGround>().flameGroundPrefab =
            EngineLoop.CreatePrefab("SimpleFlame", typeof(SpriteRenderer), typeof(SimpleFlame)).GetComponent<SimpleFlame>();
        combat.elementalPrefabFlameGround = flameGround;

        // The effects the game's code spawns by name (SpriteFx.Pool.Spawn(name) loads SpriteFx/<name>): the stun's stays
        // over the unit until the stun ends (the unit despawns it), the others play once.
        Resources.Register("SpriteFx/CCStunFx", Fx("CCStunFx", false).gameObject);
        foreach (string name in new[] { "SnareDestroyFx", "ElementalAttackFx-Fire", "ElementalAttackFx-Ice", "ElementalAttackFx-Lightning",
            "SuperArmorBreakFx", "AdditionalLifeReviveFx", "SephiriteFx", "Emoji-Surprised", "Emoji-Wonder", "Emoji-Talk", "Emoji-Sweat",
            "LightningFx", "LightningHeadFx", "LightningTailFx", "LightningFx_EX", "LightningHeadFx_EX", "LightningTailFx_EX" })
            Resources.Register("SpriteFx/" + name, Fx(name).gameObject);

        // The after-image a fast unit leaves behind (SilhouetteFx.Pool loads it by name).
        Resources.Register("SilhouetteFx", EngineLoop.CreatePrefab("SilhouetteFx", typeof(SpriteRenderer), typeof(SilhouetteFx)));

        // The spells' casting circles by magic class (ActiveSkillDatabase's names): held at the cast point until the cast
        // ends them (BEGIN, LOOP until the end request, END).
        foreach (EMagicClass magicClass in System.Enum.GetValues(typeof(EMagicClass)))
        {
            SpriteFx circle = Fx("CastingCircleFx-" + magicClass);
            circle.animator2D.entryState = "BEGIN";
            circle.overrideAnimationTransition = circle.gameObject.AddComponent<SpriteFxAnimation_MagicCircle>();
            Resources.Register("SpriteFx/" + circle.name, circle.gameObject);
        }

        // The pickups and reward chests loaded by name: a dead monster's experience and coins, a boss's dice, sapphires
        // (the spawner counts them itself: they carry no dice) and reward sephirites, a battle room's and a level up's sephirite.
        Resources.Register("Exp", Pickup<Exp>("Exp", (exp, body) => exp.spriteRenderer = body));
        Resources.Register("ExpMini", Pickup<Exp>("ExpMini", (exp, body) => exp.spriteRenderer = body));
        Resources.Register("Money", Pickup<Money>("Money", (money, body) => { }));
        Resources.Register("Dice", Pickup<Dice>("Dice", (dice, body) => dice.spriteRenderer = body));
        Resources.Register("Sapphire", Pickup<Dice>("Sapphire", (sapphire, body) => (sapphire.spriteRenderer, sapphire.amount) = (body, 0)));
        foreach ((string name, Sephirite.Type type) in new[] { ("Sephirite", Sephirite.Type.NORMAL), ("Sephirite_Huge", Sephirite.Type.BOSS),
            ("Sephirite_Tablet", Sephirite.Type.TABLET_BOSS), ("Sephirite_LVUP", Sephirite.Type.NORMAL) })
        {
            GameObject sephirite = Pickup<Sephirite>(name, (chest, body) => chest.type = type);
            sephirite.AddComponent<BoxCollider2D>();
            sephirite.AddComponent<Interactable>();
            Resources.Register("Sephirite/" + name, sephirite);
        }

        // The scene's pathfinding: one grid graph, sized and scanned over each floor the camera moves to.
        Child(root, "AstarPath", typeof(AstarPath));
    }

    /// <summary>A debuff as the network spawns it on its target (blank art: no start or loop effect).</summary>
    static T Debuff<T>(string name) where T : CharacterDebuff
    {
        return EngineLoop.CreatePrefab(name, typeof(NetworkIdentity), typeof(T)).GetComponent<T>();
    }

    /// <summary>A thing on the ground the network spawns: its body's sprite, given to setup with the component.</summary>
    static GameObject Pickup<T>(string name, System.Action<T, SpriteRenderer> setup) where T : Component
    {
        GameObject pickup = EngineLoop.CreatePrefab(name, typeof(NetworkIdentity), typeof(TopdownActorRenderingMetadata), typeof(T));
        var actor = pickup.GetComponent<TopdownActorRenderingMetadata>();
        actor.body = Child(pickup, "Body", typeof(SpriteRenderer)).transform;
        actor.bodyRenderer = actor.body.GetComponent<SpriteRenderer>();
        setup(pickup.GetComponent<T>(), actor.bodyRenderer);
        return pickup;
    }

    /// <summary>A pooled sprite effect: the ground root and its raised body, with the sprite animator that plays it once
    /// and returns it to its pool (or none: the effect stays until its spawner despawns it).</summary>
    static SpriteFx Fx(string name, bool playsOnce = true)
    {
        var fx = EngineLoop.CreatePrefab(name, typeof(SpriteFx)).GetComponent<SpriteFx>();
        fx.body = Child(fx.gameObject, "Body", typeof(SpriteRenderer)).transform;
        if (playsOnce) fx.animator2D = fx.body.gameObject.AddComponent<Animator2D_SpriteRenderer>();
        return fx;
    }
}
