/*
 * Keeps a networked dark-cloud charge pool for an avatar once its combo count is high enough,
 * refills it over time and spends charges on lightning strikes against nearby hostile units. The
 * server-only Update adds charge on timers, advances cloudTimer during battle and calls UseCloud
 * when it fires. UseCloud gathers targets and runs a coroutine that strikes once per shot,
 * spending one charge per strike unless a keep roll succeeds. Each client spawns a DarkCloudObject
 * visual in OnStartClient, and SyncVar hooks copy the value, radius and big-cloud flag onto it.
 * RPCs draw the lightning effects.
 */
using static Loc;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ComboEffect_DarkCloud : ComboEffectBase {
    [SyncVar] public bool isDarkCloudActive;
    /// <summary>
    /// Plain assignment: this property runs no hook.
    /// </summary>
    public bool NetworkisDarkCloudActive { get => isDarkCloudActive; set => isDarkCloudActive = value; }

    [Header("Combo")]
    public int darkCloudComboCount = 2;

    public LocalizedString darkCloudCreateEffectString = new LocalizedString("ComboEffect_DarkCloud_Create");

    /// <summary>
    /// Multiplies how fast cloudTimer advances, so a larger value means more frequent volleys. It
    /// is also shown as the TIME keyword.
    /// </summary>
    [SyncVar] public float lightningIntervalSpeed = 1f;
    /// <summary>
    /// The hook applies the radius to the visual only on the owning client.
    /// </summary>
    [SyncVar(hook = nameof(HandleCloudRadiusChanged))] public float cloudRadius = 5f;
    public int damagePercent = 100;
    /// <summary>
    /// Battle refill period. Update speeds its progress with the DARKCLOUDRESTOREDURINGBATTLE stat.
    /// </summary>
    private Timer darkCloudGainDuringCombat = new Timer(5f);
    /// <summary>
    /// Out-of-battle refill period. Each tick adds a flat 4 charges.
    /// </summary>
    private Timer darkCloudGainWhileOutOfCombat = new Timer(0.1f);

    public int bigCloudComboCount = 8;

    /// <summary>
    /// Base volley period. Update scales its progress by the combined cloud speed.
    /// </summary>
    public Timer cloudTimer = new Timer(2f);

    [Header("Dark Cloud")]
    private DarkCloudObject darkCloudObject;

    /// <summary>
    /// The cap is MinDarkCloud * (DarkCloudScale + 1) + defaultDarkCloud. For example, 10 * (1 + 1)
    /// + 20 = 40. It returns 0 with no avatar. Update, FreezeCloudHeal and AddCloud compute the
    /// same formula inline.
    /// </summary>
    public int MaxDarkCloud {
        get {
            if (Networkavatar != null) {
                return Networkavatar.GetCustomStat(ECustomStat.MinDarkCloud) * (Networkavatar.GetCustomStat(ECustomStat.DarkCloudScale) + 1) + defaultDarkCloud;
            }
            return 0;
        }
    }

    [SyncVar(hook = nameof(HandleDarkCloudValueChanged))] public int darkCloud = 0;

    /// <summary>
    /// Weaver-made setter of darkCloud: stores the value and runs HandleDarkCloudValueChanged on a change.
    /// </summary>
    public int NetworkdarkCloud
    {
        get { return darkCloud; }
        set
        {
            int oldValue = darkCloud;
            if (oldValue == value) return;
            darkCloud = value;
            HandleDarkCloudValueChanged(oldValue, value);
        }
    }
    /// <summary>
    /// Flat part of the cap. It is also substituted for DEFAULT in the combo description.
    /// </summary>
    public int defaultDarkCloud = 20;
    /// <summary>
    /// Passed to AddCloud by AddCloudByBread, which multiplies it by DarkCloudScale + 1. A value of
    /// zero or below adds nothing.
    /// </summary>
    [SyncVar] public int breadBonus = 0;

    /// <summary>
    /// Percent of the cap restored on each battle refill tick.
    /// </summary>
    public int defaultRestorePercent = 5;

    [SyncVar] public int eternal = 0;

    [SyncVar(hook = nameof(HandleBigCloudChanged))] public bool bigCloud;

    /// <summary>
    /// Weaver-made setter of bigCloud: stores the value and runs HandleBigCloudChanged on a change.
    /// </summary>
    public bool NetworkbigCloud
    {
        get { return bigCloud; }
        set
        {
            bool oldValue = bigCloud;
            if (oldValue == value) return;
            bigCloud = value;
            HandleBigCloudChanged(oldValue, value);
        }
    }

    /// <summary>
    /// Mirrors cloudTimer.Ratio so clients can show volley progress. It is written only while in
    /// battle with a non-zero charge.
    /// </summary>
    [SyncVar] public float cloudRatio = 0f;
    public float NetworkcloudRatio { get => cloudRatio; set => cloudRatio = value; }

    /// <summary>
    /// Raised only by the player-combo strike, after damage is applied.
    /// </summary>
    public event System.Action<UnitAvatar> OnAttackUnit;

    public override KeywordValue[] BuildDefaultEffectKeyword() {
        return new KeywordValue[] {
            new KeywordValue("TIME", lightningIntervalSpeed.ToString()),
            new KeywordValue("DAMAGE_PERCENT", damagePercent.ToString())
        };
    }

    /// <summary>
    /// Adds the cloud-creation entry at darkCloudComboCount, with defaultDarkCloud filled into the
    /// description.
    /// </summary>
    protected override void OnRequestComboData(UnitAvatar avatar, List<ComboEffectElement> elements) {
        base.OnRequestComboData(avatar, elements);

        // DarkCloud
        elements.Add(new ComboEffectElement() {
            comboCount = darkCloudComboCount,
            effectName = darkCloudCreateEffectString.ToString().Convert("DEFAULT", defaultDarkCloud.ToString())
        });
    }

    /// <summary>
    /// Raises the base count to at least darkCloudComboCount once the threshold is met. For
    /// example, with thresholds 2 and 8, comboCount 3 and a base result of 1, it returns 2 and
    /// bigCloud is false. Dropping below the threshold does not clear isDarkCloudActive; only
    /// OnDisableEffect does.
    /// </summary>
    protected override int OnEnableEffect(int comboCount, int oldComboCount) {
        var newCount = base.OnEnableEffect(comboCount, oldComboCount);
        if (comboCount >= darkCloudComboCount) {
            NetworkisDarkCloudActive = true;

            if (newCount < darkCloudComboCount) {
                newCount = darkCloudComboCount;
            }
        }

        if (comboCount >= bigCloudComboCount) {
            NetworkbigCloud = true;
        }
        else {
            NetworkbigCloud = false;
        }

        return newCount;
    }

    protected override void OnDisableEffect() {
        base.OnDisableEffect();
        NetworkisDarkCloudActive = false;
    }

    /// <summary>
    /// The circle cast can report at most 22 hits, and any further colliders are ignored.
    /// </summary>
    private RaycastHit2D[] cachedHits = new RaycastHit2D[22];
    /// <summary>
    /// Static, so every instance shares this 8-slot buffer.
    /// </summary>
    private static Collider2D[] cachedColliders = new Collider2D[8];

    [ServerCallback]
    public void Update() {
        if (!NetworkServer.active) {
            return;
        }

        if (!Networkavatar) {
            return;
        }

        if (Networkavatar.IsDead) {
            return;
        }


        var maxValue = 0;


        // With the effect inactive there is neither refill nor strikes.
        if (!isDarkCloudActive) {
            return;
        }

        if (!Networkavatar.IsInBattle) {
            // Out-of-battle refill adds 4 per tick, then clamps to the cap. For example, with a
            // cap of 40, a value of 38 becomes 42 and is then set to 40, so the hook fires twice.
            if (darkCloudGainWhileOutOfCombat.Update(Time.deltaTime)) {
                maxValue = Networkavatar.GetCustomStat(ECustomStat.MinDarkCloud) * (Networkavatar.GetCustomStat(ECustomStat.DarkCloudScale) + 1) + defaultDarkCloud;
                if (darkCloud < maxValue) {
                    NetworkdarkCloud = darkCloud + 4;

                    if (darkCloud > maxValue) {
                        NetworkdarkCloud = maxValue;
                    }
                }
            }

            // Leaving here means volleys fire only during battle.
            return;
        }


        // A stat of 50 gives 1.5, so the battle refill timer runs 1.5 times as fast.
        var cloudSpeedPercent = 1 + (Networkavatar.GetCustomStatUnsafe("DARKCLOUDRESTOREDURINGBATTLE") / 100f);

        if (darkCloudGainDuringCombat.Update(Time.deltaTime * cloudSpeedPercent)) {
            maxValue = Networkavatar.GetCustomStat(ECustomStat.MinDarkCloud) * (Networkavatar.GetCustomStat(ECustomStat.DarkCloudScale) + 1) + defaultDarkCloud;
            if (darkCloud < maxValue) {
                var restorePercent = defaultRestorePercent;

                // 5% of a cap of 40 restores 2. A cap of 10 gives 0.5, which truncates to 0 and is
                // raised to 1 below.
                var restoreValue = (int)(maxValue * restorePercent / 100f);

                if (restoreValue < 1) {
                    restoreValue = 1;
                }

                NetworkdarkCloud = darkCloud + restoreValue;

                if (darkCloud > maxValue) {
                    NetworkdarkCloud = maxValue;
                }
            }
        }

        // With no charge, cloudTimer stops advancing and cloudRatio keeps its last value.
        if (darkCloud == 0) {
            return;
        }

        var dynamicCloudSpeed = Networkavatar.GetCustomStatUnsafe("DARKCLOUDSPEED") / 100f;
        var attackSpeedBonus = 0f;

        // The bonus is AttackSpeed * stat / 100 / 100. For example, 50 * 40 / 100 / 100 = 0.2.
        // With DARKCLOUDSPEED at 50 and an interval speed of 1, the final speed is 1 * (1 + 0.5 +
        // 0.2) = 1.7.
        if (Networkavatar.GetCustomStatUnsafe("DARKCLOUDATKSPEEDBONUS") > 0) {
            attackSpeedBonus = (Networkavatar.GetCustomStat(ECustomStat.AttackSpeed) * Networkavatar.GetCustomStatUnsafe("DARKCLOUDATKSPEEDBONUS") / 100f) / 100f;
        }

        // 최종 구름 시간 계산
        var cloudSpeed = lightningIntervalSpeed * (1f + dynamicCloudSpeed + attackSpeedBonus);

        // Volleys from the timer require and consume charge.
        if (cloudTimer.Update(Time.deltaTime * cloudSpeed)) {
            UseCloud(true);
        }

        NetworkcloudRatio = cloudTimer.Ratio;
    }

    /// <summary>
    /// Every client builds its own visual within 5 units of the avatar, parented to the avatar's
    /// parent. bigCloud is copied here because its hook had no visual to update before this point.
    /// Only the owner applies the radius.
    /// </summary>
    public override void OnStartClient() {
        base.OnStartClient();
        var darkCloudObj = Instantiate(CombatManager.Instance.darkCloudPrefab, Networkavatar.transform.position + (Vector3)Random.insideUnitCircle * 5, Quaternion.identity, Networkavatar.transform.parent);
        darkCloudObject = darkCloudObj.GetComponent<DarkCloudObject>();
        darkCloudObject.SetParent(this);
        darkCloudObject.bigCloud = bigCloud;

        if (isOwned) {
            darkCloudObject.isOwned = true;
            darkCloudObject.SetCloudRadius(cloudRadius);
        }
    }

    /// <summary>
    /// Removes the client-side visual together with this object.
    /// </summary>
    public override void OnStopClient() {
        base.OnStopClient();

        Destroy(darkCloudObject.gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// Keeps the visual under the avatar's new parent when the floor changes.
    /// </summary>
    public void HandleAvatarMovedFloor(FloorData newFloor) {
        darkCloudObject.transform.SetParent(Networkavatar.transform.parent);
    }

    /// <summary>
    /// Snaps the visual onto the avatar so it does not trail from the old spot.
    /// </summary>
    public void HandleAvatarTeleported() {
        darkCloudObject.transform.position = Networkavatar.transform.position;
    }

    /// <summary>
    /// Sets the charge directly, with no cap or scale multiplier, unlike AddCloud.
    /// </summary>
    public void Initialize(int cloud) {
        NetworkdarkCloud = cloud;
    }

    /// <summary>
    /// Takes a percent of the cap and passes it to AddCloud, which multiplies it by DarkCloudScale
    /// + 1 again. For example, a cap of 40 at 25% gives 10, and with a scale of 1 that adds 20
    /// before clamping.
    /// </summary>
    [Server]
    public void FreezeCloudHeal(int percent) {
        RpcCreateFreezeCloudHealFx();
        var maxValue = Networkavatar.GetCustomStat(ECustomStat.MinDarkCloud) * (Networkavatar.GetCustomStat(ECustomStat.DarkCloudScale) + 1) + defaultDarkCloud;
        AddCloud((int)(maxValue * percent / 100f));
    }

    public GameObject freezeCloudHealFxPrefab;

    [ClientRpc]
    private void RpcCreateFreezeCloudHealFx() {
        // Each reference is checked because the visual or its renderer may be absent on a client.
        if (freezeCloudHealFxPrefab && darkCloudObject && darkCloudObject.cloudRenderer) {
            SpriteFx.Pool.Spawn(freezeCloudHealFxPrefab, darkCloudObject.transform.position).SetBodyYPos(darkCloudObject.cloudRenderer.transform.localPosition.y);
        }
    }

    /// <summary>
    /// Does nothing at or above the cap. Otherwise it adds cloud * (DarkCloudScale + 1) and clamps
    /// the result to the cap.
    /// </summary>
    public void AddCloud(int cloud) {
        var maxValue = Networkavatar.GetCustomStat(ECustomStat.MinDarkCloud) * (Networkavatar.GetCustomStat(ECustomStat.DarkCloudScale) + 1) + defaultDarkCloud;

        if (darkCloud < maxValue) {
            var actucalValue = cloud * (Networkavatar.GetCustomStat(ECustomStat.DarkCloudScale) + 1);

            Debug.Log($"AddCloud: {actucalValue}");

            NetworkdarkCloud = darkCloud + actucalValue;

            if (darkCloud > maxValue) {
                NetworkdarkCloud = maxValue;
            }
        }
    }

    public bool AddCloudByBread() {
        if (breadBonus <= 0) {
            return false;
        }

        AddCloud(breadBonus);

        return true;
    }

    /// <summary>
    /// Shot count comes from DARKCLOUDMULTISHOT, and zero or negative becomes 1.
    /// </summary>
    public void UseCloud(bool needCloudValue) {
        var multishot = Networkavatar.GetCustomStatUnsafe("DARKCLOUDMULTISHOT");

        if (multishot <= 0) {
            multishot = 1;
        }

        StartCoroutine(UseCloudCoroutine(needCloudValue, multishot));
    }

    /// <summary>
    /// Takes the count as given, so a multishot of 0 fires nothing.
    /// </summary>
    public void UseCloud(bool needCloudValue, int multishot) {
        StartCoroutine(UseCloudCoroutine(needCloudValue, multishot));
    }

    /// <summary>
    /// One cached wait instance is reused for every shot delay.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(0.133f);

    /// <summary>
    /// Targets are gathered once and reused for every shot, with a random pick each time, so one
    /// unit can be hit repeatedly. Each shot still waits 0.133 s even when it fires nothing.
    /// </summary>
    public IEnumerator UseCloudCoroutine(bool needCloudValue, int multishot) {
        if (CombatManager.Instance.PeaceMode) {
            yield break;
        }

        // A zero direction and distance make the cast act as an overlap test of radius cloudRadius
        // around the avatar.
        var hitCount = Physics2D.CircleCastNonAlloc(Networkavatar.transform.position, cloudRadius, Vector2.zero, cachedHits, 0, CombatManager.Topdown1FLayerMask);

        var targets = new List<UnitAvatar>();

        for (int i = 0; i < hitCount; i++) {
            if (cachedHits[i].transform.TryGetComponent<Hitbox>(out var colliderObj)) {
                var comb = colliderObj.GetCombatBehaviour(0);

                if (comb) {
                    if (comb is UnitAvatar avatar) {
                        if (!avatar.IsDead && !avatar.IsInvulnerable && avatar.canBeTarget.IsTrue()) {
                            // Keeps only units whose hostile faction layers include this avatar's
                            // faction.
                            if (CombatManager.ContainsAttackableFaction(avatar.GetHostileFactionLayers(), Networkavatar.faction)) {
                                targets.Add(avatar);
                            }
                        }
                    }
                }
            }
        }

        for (int i = 0; i < multishot; i++) {
            // When needCloudValue is false, shots ignore the charge and spend none.
            if (!needCloudValue || darkCloud > 0) {
                if (targets.Count > 0) {
                    int targetIndex = Random.Range(0, targets.Count);

                    FireLightning(targets[targetIndex]);

                    if (needCloudValue) {
                        var keepValue = Networkavatar.GetCustomStatUnsafe("DARKCLOUDKEEP");

                        // With DARKCLOUDKEEP at 30, about 70% of strikes spend a charge. A value
                        // of 100 or more never spends one.
                        if (Random.Range(0, 100) >= keepValue) {
                            NetworkdarkCloud = darkCloud - 1;
                        }
                    }
                }
            }

            yield return wait;
        }
    }

    protected virtual void FireLightning(UnitAvatar target) {
        //외부에서 플레이어 폭풍을 사용하는 타입도 존재하기 때문에 이렇게 처리
        if (isPlayerCombo) {
            Vector3 pos;

            if (target) {
                pos = target.transform.position;
            }
            else {
                // Without a target, the strike point is a random spot within one unit of this
                // object.
                pos = transform.position + (Vector3)Random.insideUnitCircle;
            }

            // Direction from the cloud's renderer to the strike point, used as the damage
            // direction.
            var cloudDir = (pos - darkCloudObject.cloudRenderer.transform.position);

            var critPercent = Networkavatar.GetCustomStatUnsafe("DARKCLOUDLUCK");
            var isCritActivated = Random.Range(0, 100) < critPercent;

            // A crit doubles the damage, then DARKCLOUDDAMAGE adds a percent. For example, 100 at
            // 100% with a crit gives 200, and a +25 bonus makes it 250.
            var damage = Networkavatar.GetCustomStat(ECustomStat.LightningDamage) * (damagePercent / 100f) * (isCritActivated ? 2 : 1);
            var bonusPercent = Networkavatar.GetCustomStatUnsafe("DARKCLOUDDAMAGE");
            damage += damage * (bonusPercent / 100f);

            var damageInstance = DamageInstance.GetDamage(Networkavatar, "Ability_DarkCloud", pos, 4294967295L, damage, EDamageType.Projectile, EDamageFromType.None, cloudDir.normalized, 0, 0f);
            damageInstance.elementalType = EDamageElementalType.Lightning;
            target.ApplyDamage(damageInstance);

            OnAttackUnit?.Invoke(target);

            // Only the owner's client draws this strike.
            TargetCreateFx(connectionToClient, pos, isCritActivated);
        }
        else {
            if (target) {
                // The delayed path strikes the position the target had when this was called.
                StartCoroutine(DelayedLightningCoroutine(target.transform.position));
            }
        }
    }

    /// <summary>
    /// Warns all clients, waits 0.5 s, then damages only the first combat behaviour found within
    /// 0.66 units (at most 8 colliders). The crit is rolled once and damagePercent is not applied.
    /// The effect plays even if nothing was hit.
    /// </summary>
    private System.Collections.IEnumerator DelayedLightningCoroutine(Vector3 targetPos) {
        RpcCreateWarning(targetPos);

        yield return new WaitForSeconds(0.5f);

        var critPercent = Networkavatar.GetCustomStatUnsafe("DARKCLOUDLUCK");
        var isCritActivated = Random.Range(0, 100) < critPercent;

        var hitCount = Physics2D.OverlapCircleNonAlloc(targetPos, 0.66f, cachedColliders);

        for (int i = 0; i < hitCount; i++) {
            if (cachedColliders[i].TryGetComponent<Hitbox>(out var colliderObj)) {
                var comb = colliderObj.GetCombatBehaviour(0);

                if (comb) {
                    var cloudDir = (comb.transform.position - targetPos);

                    float damage = Networkavatar.GetCustomStat(ECustomStat.LightningDamage) * (isCritActivated ? 2 : 1);
                    var bonusPercent = Networkavatar.GetCustomStatUnsafe("DARKCLOUDDAMAGE");
                    damage += damage * (bonusPercent / 100f);

                    var damageInstance = DamageInstance.GetDamage(Networkavatar, "Ability_DarkCloud", targetPos, Networkavatar.GetHostileFactionLayers(), damage, EDamageType.Projectile, EDamageFromType.None, cloudDir.normalized, 0, 0f);
                    damageInstance.elementalType = EDamageElementalType.Lightning;
                    comb.ApplyDamage(damageInstance);

                    break;
                }
            }
        }

        RpcCreateFx(targetPos, isCritActivated);
    }

    /// <summary>
    /// Owner-only counterpart of RpcCreateFx. The EX sprites mark a crit.
    /// </summary>
    [TargetRpc]
    private void TargetCreateFx(NetworkConnectionToClient conn, Vector3 targetPos, bool ex) {
        if (!darkCloudObject) {
            return;
        }

        var cloudDir = (darkCloudObject.cloudRenderer.transform.position - targetPos);

        if (ex) {
            var targetFx = SpriteFx.Pool.Spawn("LightningFx_EX", targetPos);
            targetFx.SetRotation(new Vector3(0, 0, cloudDir.GetAngleFromVector()));
            // Stretches the bolt to the distance between the cloud and the target.
            targetFx.animator2D.SetSizeY(cloudDir.magnitude);

            SpriteFx.Pool.Spawn("LightningHeadFx_EX", targetPos);

            SpriteFx.Pool.Spawn("LightningTailFx_EX", darkCloudObject.cloudRenderer.transform.position);
        }
        else {
            var targetFx = SpriteFx.Pool.Spawn("LightningFx", targetPos);
            targetFx.SetRotation(new Vector3(0, 0, cloudDir.GetAngleFromVector()));
            targetFx.animator2D.SetSizeY(cloudDir.magnitude);

            SpriteFx.Pool.Spawn("LightningHeadFx", targetPos);

            SpriteFx.Pool.Spawn("LightningTailFx", darkCloudObject.cloudRenderer.transform.position);
        }

        darkCloudObject.Attack();
    }

    [ClientRpc]
    private void RpcCreateWarning(Vector3 targetPos) {
        if (!darkCloudObject) {
            return;
        }

        if (Networkavatar) {
            // The warning shows when there is no combat manager or when the manager allows this
            // avatar's warnings.
            if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(Networkavatar)) {
                AOEWarningFactory.CreateAoe_Rectangle(targetPos, targetPos, AOEWarningFactory.HostileWarningColor, new Vector2(1f, 1f), 0.5f);
            }
        }
    }

    [ClientRpc]
    private void RpcCreateFx(Vector3 targetPos, bool ex) {
        if (!darkCloudObject) {
            return;
        }

        var cloudDir = (darkCloudObject.cloudRenderer.transform.position - targetPos);

        if (ex) {
            var targetFx = SpriteFx.Pool.Spawn("LightningFx_EX", targetPos);
            targetFx.SetRotation(new Vector3(0, 0, cloudDir.GetAngleFromVector()));
            targetFx.animator2D.SetSizeY(cloudDir.magnitude);

            SpriteFx.Pool.Spawn("LightningHeadFx_EX", targetPos);

            SpriteFx.Pool.Spawn("LightningTailFx_EX", darkCloudObject.cloudRenderer.transform.position);
        }
        else {
            var targetFx = SpriteFx.Pool.Spawn("LightningFx", targetPos);
            targetFx.SetRotation(new Vector3(0, 0, cloudDir.GetAngleFromVector()));
            targetFx.animator2D.SetSizeY(cloudDir.magnitude);

            SpriteFx.Pool.Spawn("LightningHeadFx", targetPos);

            SpriteFx.Pool.Spawn("LightningTailFx", darkCloudObject.cloudRenderer.transform.position);
        }

        darkCloudObject.Attack();
    }


    /// <summary>
    /// The guard covers hook calls that happen before OnStartClient creates the visual, or where no
    /// visual exists.
    /// </summary>
    private void HandleDarkCloudValueChanged(int oldValue, int newValue) {
        if (darkCloudObject) {
            darkCloudObject.SetCloudValue(newValue);
        }
    }

    /// <summary>
    /// Only the owning client shows the radius, matching OnStartClient.
    /// </summary>
    private void HandleCloudRadiusChanged(float oldValue, float newValue) {
        if (!isOwned) {
            return;
        }

        if (darkCloudObject) {
            darkCloudObject.SetCloudRadius(newValue);
        }
    }

    private void HandleBigCloudChanged(bool oldValue, bool newValue) {
        if (darkCloudObject) {
            darkCloudObject.bigCloud = newValue;
        }
    }
}
