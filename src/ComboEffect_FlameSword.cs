/*
 * Keeps a replicated count of swords that the avatar fires at targets, and lets the owning client
 * pick them back up. The server holds currentSword and lowers it by one for each attack. Each
 * attack plays an effect, then spawns a delayed damage collision, then tells the owning client to
 * drop a pick at the target. Returned picks become server-spawned return projectiles, capped by
 * outstandingPickCount. Clients show one floating image per sword, following the avatar, plus a
 * count label. Enabling the effect subscribes to the avatar's battle-start and attack events, and
 * disabling it unsubscribes them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;

public class ComboEffect_FlameSword : ComboEffectBase, IKeywordValueConvertible
{
    [Header("Active Casting")]
    public Sprite icon;

    [Header("Flame Sword Pick")]
    public GameObject flameSwordPickPrefab;
    /// <summary>
    /// Each _Frost prefab in this class replaces its plain counterpart whenever the avatar's
    /// FLAMESWORDFROST custom stat is above zero.
    /// </summary>
    public GameObject flameSwordPickPrefab_Frost;

    [Header("Flame Sword Return")]
    public GameObject flameSwordReturnPrefab;
    public GameObject flameSwordReturnFxPrefab;
    public GameObject flameSwordReturnPrefab_Frost;
    public GameObject flameSwordReturnFxPrefab_Frost;

    public GameObject flameSwordAttackPrefab;
    public GameObject flameSwordAttackPrefab_Lucky;
    public GameObject flameSwordAttackFxPrefab;
    public GameObject flameSwordAttackFxPrefab_Lucky;
    public GameObject flameSwordAttackFxPrefab_Frost;
    public GameObject flameSwordAttackFxPrefab_Lucky_Frost;

    [SyncVar]
    public bool isFlameSwordEnabled;
    [SyncVar(hook = "OnCurrentSwordChanged")]
    public int currentSword;
    /// <summary>
    /// Server code writes the count only through this property and never through the field, so
    /// every change is replicated and OnCurrentSwordChanged runs on clients.
    /// </summary>
    public int NetworkcurrentSword { get => currentSword; set => GeneratedSyncVarSetter(value, ref currentSword, 128uL, OnCurrentSwordChanged); }
    /// <summary>
    /// Holds the base cap only; every use of the cap adds the FLAMESWORDMAX custom stat to it, so a
    /// stat change takes effect without rewriting this field.
    /// </summary>
    public int maxSword;
    bool isSwordInitialized;

    [Header("Sword Images")]
    public GameObject flameSwordDisappearFxPrefab;
    public GameObject swordImagePrefab;
    public GameObject flameSwordDisappearFxPrefab_Frost;
    public GameObject swordImagePrefab_Frost;
    bool isPlayerPositionSet;

    [Header("UI")]
    public GameObject swordCountUIObj;
    public TMP_Text swordCountText;

    public LocalizedString flameSwordSkillNameString = new LocalizedString("ComboEffect_FlameSword_Skill_Name");
    public LocalizedString flameSwordSkillEffectString = new LocalizedString("ComboEffect_FlameSword_Skill_Effect");
    public LocalizedString flameSwordSkillEffectHeaderString = new LocalizedString("Skill_Specs_Common");
    public LocalizedString flameSwordSkillEffectValueString = new LocalizedString("Skill_SpecsValue_Common");

    public bool autoBindQuickSlotClientside
    {
        get;
        set;
    } = true;

    public EActiveType ActiveType => EActiveType.Ability;

    [Header("Special Effect : FlameSword Enable")]
    public int flameSwordComboCount = 2;
    public LocalizedString flameSwordCreateEffectString = new LocalizedString("ComboEffect_FlameSword_Create");
    public int defaultMaxSword = 4;
    public float damagePercent = 150f;

    [Header("Recharge System")]
    public float rechargeTime = 20f;

    /// <summary>
    /// Each entry is the seconds left before one sword comes back; UpdateRechargeSystem counts
    /// every entry down by the same frame time.
    /// </summary>
    Queue<float> rechargeQueue = new Queue<float>();

    /// <summary>
    /// damagePercent is turned into text as-is, so the default 150 becomes "150".
    /// </summary>
    public override Loc.KeywordValue[] BuildDefaultEffectKeyword()
    {
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("DAMAGE_PERCENT", damagePercent.ToString())
        };
    }
    protected override void OnRequestComboData(UnitAvatar avatar, List<ComboEffectElement> elements)
    {
        base.OnRequestComboData(avatar, elements);

        elements.Add(new ComboEffectElement()
        {
            comboCount = flameSwordComboCount,
            effectName = Loc.Convert(flameSwordCreateEffectString.ToString(), "SWORD", maxSword.ToString(), true),
        });
    }

    List<FlameSwordImage> swordImages = new List<FlameSwordImage>();
    Vector3 playerPosition = Vector3.zero;
    List<FlameSwordPickLocal> pickList = new List<FlameSwordPickLocal>();
    /// <summary>
    /// Offset applied below the averaged sword position when the count label is placed.
    /// </summary>
    public Vector3 swordCountUIOffset = new Vector3(0, -0.625f);
    Vector3 latestUIOffset = Vector3.zero;
    /// <summary>
    /// Server-side count of picks created but not yet returned; CmdCreateReturnProjectile never
    /// spawns more return projectiles than this.
    /// </summary>
    int outstandingPickCount = 0;

    [Header("Cooldown")]
    public float minCooldownTime = 0.15f;
    /// <summary>
    /// Enforces a gap of at least minCooldownTime between triggers from HandleAttackUnit; only the
    /// server's Update clears it.
    /// </summary>
    bool isCooldown = false;
    float cooldownTimer = 0f;

    /// <summary>
    /// On a host both the isServer and the isClient branches run in the same frame.
    /// </summary>
    void Update()
    {
        if (isServer)
        {
            if (isFlameSwordEnabled)
            {
                UpdateRechargeSystem();
            }

            if (isCooldown)
            {
                cooldownTimer += Time.deltaTime;
                if (cooldownTimer >= minCooldownTime)
                {
                    isCooldown = false;
                    cooldownTimer = 0f;
                }
            }

            // The flag is recomputed from the stat every frame; the setter replicates it and runs
            // the hook when the stat crosses zero.
            NetworkisFrostSword = avatar.GetCustomStatUnsafe("FLAMESWORDFROST") > 0;
        }

        if (isClient)
        {
            if (avatar)
            {
                // On the first frame the anchor snaps to the avatar itself; after that it sits at
                // the offset (-0.5, 0.1875) from the avatar.
                if (!isPlayerPositionSet)
                {
                    playerPosition = avatar.transform.position;
                    isPlayerPositionSet = true;
                    swordCountUIObj.transform.localPosition = Vector2.zero;
                    latestUIOffset = Vector3.zero;
                }
                else
                {
                    Vector3 avatarPos = avatar.transform.position + new Vector3(-.5f, 0.1875f);
                    playerPosition = avatarPos;
                }
            }
            else
            {
                swordCountUIObj.transform.localPosition = Vector2.zero;
            }
            Vector3 cPos = Vector3.zero;
            // Each image eases toward the anchor plus its own offset, and its step grows with
            // distance. For example, at distance 2, speed 10 and a 0.016 s frame, it moves 0.32
            // units. Beyond 20 units it snaps instead.
            for (int i = 0; i < swordImages.Count; i++)
            {
                FlameSwordImage img = swordImages[i];
                Vector3 pos = playerPosition + img.offset;
                Vector3 dif = pos - img.transform.position;
                float dist = dif.magnitude;
                if (dist > 20f)
                {
                    img.transform.position = pos;
                }
                else
                {
                    float delta = Time.deltaTime * dist * img.speed;
                    img.transform.position = Vector3.MoveTowards(img.transform.position, pos, delta);
                }
                // Running sum of the image positions; it is averaged below to place the label.
                cPos += img.transform.position;
            }

            if (avatar)
            {
                if (isFlameSwordEnabled)
                {
                    if (swordImages.Count > 0)
                    {
                        // For example, three swords averaging (1, 2, 0) with the default offset
                        // put the label at (1, 1.375, 0).
                        cPos /= swordImages.Count;
                        swordCountUIObj.transform.position = cPos + swordCountUIOffset;
                        latestUIOffset = cPos - playerPosition;
                    }
                    else
                    {
                        // With no images to average, the label falls back to the same anchor the
                        // swords follow.
                        swordCountUIObj.transform.position = avatar.transform.position + new Vector3(-.5f, 0.1875f);
                    }
                }
                else
                {
                    swordCountUIObj.transform.localPosition = Vector2.zero;
                }
            }
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Only the server sets the cap; every cap calculation that adds FLAMESWORDMAX runs in
        // server code.
        maxSword = defaultMaxSword;
    }

    /// <summary>
    /// Rebuilds the queue without the expired entries and adds all swords that expired this frame
    /// in one call. For example, {0.01, 5} with a 0.02 s frame yields one sword and leaves {4.98}.
    /// AddSword clamps the result at the cap.
    /// </summary>
    private void UpdateRechargeSystem()
    {
        int rechargedCount = 0;
        var newQueue = new Queue<float>();
        
        while (rechargeQueue.Count > 0)
        {
            float remainingTime = rechargeQueue.Dequeue() - Time.deltaTime;
            if (remainingTime <= 0)
            {
                rechargedCount++;
            }
            else
            {
                newQueue.Enqueue(remainingTime);
            }
        }
        rechargeQueue = newQueue;

        if (rechargedCount > 0)
        {
            AddSword(rechargedCount);
            Debug.Log($"FlameSword recharged: +{rechargedCount}, Current: {currentSword}");
        }
    }

    /// <summary>
    /// Reaching the threshold raises the base result to at least flameSwordComboCount; for example,
    /// comboCount 3 with a base result of 0 returns 2. The handlers added here are removed in
    /// OnDisableEffect.
    /// </summary>
    protected override int OnEnableEffect(int comboCount, int oldComboCount)
    {
        int adequateComboCount = base.OnEnableEffect(comboCount, oldComboCount);

        if (flameSwordComboCount <= comboCount)
        {
            isFlameSwordEnabled = true;

            if (adequateComboCount < flameSwordComboCount)
                adequateComboCount = flameSwordComboCount;
        }

        if (avatar)
        {
            avatar.OnStartBattle += OnStartBattle;
            avatar.OnAttackUnit += HandleAttackUnit;
        }

        return adequateComboCount;
    }

    /// <summary>
    /// When the effect is on and isSwordInitialized is false, the count is filled to the full cap,
    /// for example 4 + FLAMESWORDMAX 1 = 5. Otherwise the count is zeroed, which clears every
    /// client's sword images through the hook.
    /// </summary>
    public override EComboEnableResult Enable(int comboCount, out int appliedComboEffectCount)
    {
        EComboEnableResult result = base.Enable(comboCount, out appliedComboEffectCount);

        if (isFlameSwordEnabled)
        {
            if (!isSwordInitialized)
            {
                NetworkcurrentSword = maxSword + avatar.GetCustomStatUnsafe("FLAMESWORDMAX");
            }
        }
        else
        {
            NetworkcurrentSword = 0;
        }

        return result;
    }

    /// <summary>
    /// The avatar parameter hides the field; swords are fired at this attacking avatar's own
    /// position. Sword collisions are spawned with EDamageFromType.None, a type this check does not
    /// accept.
    /// </summary>
    private void HandleAttackUnit(UnitAvatar avatar, DamageInstance damage)
    {
        Debug.Log($"HandleAttackUnit: {damage.fromType}");
        if (avatar)
        {
            if (avatar.IsDead)
                return;

            if (isCooldown)
                return;

            if (damage.fromType == EDamageFromType.DirectAttack || damage.fromType == EDamageFromType.Magic)
            {
                isCooldown = true;
                cooldownTimer = 0f;
                LocalFireSword(avatar.transform.position);
            }
        }
    }

    protected override void OnDisableEffect()
    {
        base.OnDisableEffect();
        isFlameSwordEnabled = false;

        if (avatar)
        {
            avatar.OnStartBattle -= OnStartBattle;
            avatar.OnAttackUnit -= HandleAttackUnit;
        }
    }

    /// <summary>
    /// Runs only on the server. It refills when the effect is on, then forgets all outstanding
    /// picks, so picks from an earlier battle can no longer produce return projectiles.
    /// </summary>
    private void OnStartBattle()
    {
        if (isServer)
        {
            if (isFlameSwordEnabled)
            {
                RefillSword();
            }

            outstandingPickCount = 0;
            RpcClearAllPick();
        }
    }

    /// <summary>
    /// Picks every live pick object on each client and empties the list; any exception is logged
    /// instead of propagated.
    /// </summary>
    [ClientRpc]
    private void RpcClearAllPick()
    {
        try
        {
            foreach (var item in pickList)
            {
                if (item)
                {
                    item.Pick();
                }
            }
            pickList.Clear();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Compares against the full cap, base plus FLAMESWORDMAX, which is the same cap AddSwordServer
    /// and RefillSword use.
    /// </summary>
    public bool IsMax()
    {
        int finalMaxSword = maxSword + avatar.GetCustomStatUnsafe("FLAMESWORDMAX");
        return currentSword >= finalMaxSword;
    }

    /// <summary>
    /// Clients cannot write the SyncVar, so a call from a client goes to the server through a
    /// command.
    /// </summary>
    public void AddSword(int amount)
    {
        if (isServer)
        {
            AddSwordServer(amount);
        }
        else
        {
            CmdAddSword(amount);
        }
    }

    [Command]
    private void CmdAddSword(int amount)
    {
        AddSwordServer(amount);
    }

    /// <summary>
    /// For example, current 3 plus amount 4 with a cap of 5 gives 5; the result never goes above
    /// the cap.
    /// </summary>
    private void AddSwordServer(int amount)
    {
        int finalMaxSword = maxSword + avatar.GetCustomStatUnsafe("FLAMESWORDMAX");
        NetworkcurrentSword = Mathf.Min(currentSword + amount, finalMaxSword);
    }

    /// <summary>
    /// Sets the count straight to the cap, whatever the current count is.
    /// </summary>
    public void RefillSword()
    {
        int finalMaxSword = maxSword + avatar.GetCustomStatUnsafe("FLAMESWORDMAX");
        NetworkcurrentSword = finalMaxSword;
    }

    /// <summary>
    /// Marks each live pick as picked and records its position, then empties the list before asking
    /// the server for the return projectiles.
    /// </summary>
    [Client]
    public void ReturnAllSwordClientside()
    {
        try
        {
            List<Vector2> posList = new List<Vector2>();
            
            foreach (var pick in pickList)
            {
                if (pick)
                {
                    pick.Pick();
                    posList.Add(pick.transform.position);
                }
            }

            pickList.Clear();

            CmdCreateReturnProjectile(avatar.transform.position, posList.ToArray());
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// A null array does nothing. Otherwise the array is cut to the outstanding count, so a client
    /// sending 5 positions while 3 are outstanding gets 3 projectiles, and the count drops to 0.
    /// </summary>
    [Command]
    void CmdCreateReturnProjectile(Vector2 avatarPos, Vector2[] pickPositions)
    {
        if (pickPositions == null)
            return;

        int returnCount = Mathf.Min(pickPositions.Length, outstandingPickCount);
        if (returnCount < pickPositions.Length)
        {
            pickPositions = pickPositions.Take(returnCount).ToArray();
        }
        outstandingPickCount -= returnCount;

        int flameSwordFrostValue = avatar.GetCustomStatUnsafe("FLAMESWORDFROST");

        foreach (var pickPos in pickPositions)
        {
            GameObject obj = Instantiate(flameSwordFrostValue > 0 ? flameSwordReturnPrefab_Frost : flameSwordReturnPrefab, pickPos, Quaternion.identity);
            obj.GetComponent<FlameSwordReturn>().Initialize(avatar, this);
            NetworkServer.Spawn(obj);
        }
        // The effect RPC gets the trimmed array, so the visual beams match the projectiles that
        // were actually spawned.
        RpcCreateReturnFx(avatarPos, pickPositions, flameSwordFrostValue);
    }

    /// <summary>
    /// Each effect is stretched so its height equals the pick-to-avatar distance, then rotated
    /// along that vector, drawing a line back to the avatar.
    /// </summary>
    [ClientRpc]
    private void RpcCreateReturnFx(Vector2 avatarPos, Vector2[] pickPositions, int flameSwordFrostValue)
    {
        try
        {
            var prefab = flameSwordFrostValue > 0 ? flameSwordReturnFxPrefab_Frost : flameSwordReturnFxPrefab;
            foreach (var pickPos in pickPositions)
            {
                Vector2 dif = avatarPos - pickPos;
                var fx = SpriteFx.Pool.Spawn(prefab, pickPos);
                Vector2 fxSize = fx.animator2D.GetSize();
                fxSize.y = dif.magnitude;
                fx.animator2D.SetSize(fxSize);
                fx.SetRotation(new Vector3(0, 0, BratavexUtility.GetAngleFromVector(dif)));
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    public void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        FireSword(aimedPosition, aimedTarget);
    }

    /// <summary>
    /// A live target overrides the aimed position, so the swords follow that unit's current
    /// location.
    /// </summary>
    public void FireSword(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        if (aimedTarget)
        {
            aimedPosition = aimedTarget.transform.position;
        }

        if (isServer)
        {
            LocalFireSword(aimedPosition);
        }
        else
        {
            CmdFireSword(aimedPosition);
        }
    }

    [Command]
    private void CmdFireSword(Vector3 motionTo)
    {
        LocalFireSword(motionTo);
    }

    /// <summary>
    /// Fires 1 + FLAMESWORDADDITIONALATTACK swords, each costing one, and stops when the count
    /// reaches zero. For example, with the stat at 2 and 2 swords, two are fired and the third pass
    /// returns. Each sword gets its own coroutine.
    /// </summary>
    [Server]
    private void LocalFireSword(Vector3 motionTo)
    {
        int numAttack = 1;
        
        if (avatar)
        {
            int attackNum = avatar.GetCustomStatUnsafe("FLAMESWORDADDITIONALATTACK");
            numAttack += attackNum;
        }

        for (int i = 0; i < numAttack; i++)
        {
            if (currentSword <= 0)
                return;

            NetworkcurrentSword = currentSword - 1;
            StartCoroutine(CreateFlameSword(motionTo));
        }
    }

    /// <summary>
    /// These cached wait objects are shared by every CreateFlameSword coroutine.
    /// </summary>
    WaitForSeconds wait005 = new WaitForSeconds(0.05f);
    WaitForSeconds wait02 = new WaitForSeconds(0.2f);
    IEnumerator CreateFlameSword(Vector3 motionTo)
    {
        // FLAMESWORDLUCK is a percentage; a value of 25 makes about one sword in four lucky.
        bool luck = Random.value < avatar.GetCustomStatUnsafe("FLAMESWORDLUCK") / 100f;

        // The sword starts 2.5 units from the target in a random direction, and the attack effect,
        // collision and angle all use that start point.
        Vector3 startPos = motionTo + (Vector3)(Random.insideUnitCircle.normalized) * 2.5f;
        Vector3 targetPos = motionTo;
        float angle = BratavexUtility.GetAngle((Vector2)targetPos, (Vector2)startPos);
        RpcCreateFlameSwordAttackFx(startPos, angle, luck);

        // Damage is computed after this 0.2 s delay, so stat changes made during the wait still
        // apply.
        yield return wait02;
        float damage = GetDamage(luck);
        var attackPrefab = luck ? flameSwordAttackPrefab_Lucky : flameSwordAttackPrefab;

        var col = MeleeCollision.Pool.Spawn(attackPrefab, startPos, true, EDamageFromType.None,
            "Ability_FlameSword", damage, 0, 0, avatar, avatar.GetHostileFactionLayers(), 0,
            startPos, targetPos, null, null, 0, EDamageElementalType.Physical, true);

        // These stats are added on top of whatever the spawned collision already holds.
        col.additionalCriticalChancePercent += avatar.GetCustomStatUnsafe("FLAMESWORDCRITICAL");
        col.additionalCriticalDamageRate += avatar.GetCustomStatUnsafe("FLAMESWORDCRITICALDAMAGERATE");
        col.ignoreDefense += avatar.GetCustomStatUnsafe("FLAMESWORDIGNOREDEFENSE");

        bool isFlameSwordFrost = avatar.GetCustomStatUnsafe("FLAMESWORDFROST") > 0;
        col.elementalType = isFlameSwordFrost ? EDamageElementalType.Ice : EDamageElementalType.Fire;

        yield return wait005;
        // The pick is counted on the server before the client is told to create it, so a later
        // return request for it is accepted.
        outstandingPickCount++;
        TargetCreatePick(avatar.connectionToClient, (Vector2)motionTo);
    }

    /// <summary>
    /// Runs only on the owning client; that client's view of the frost stat chooses the pick
    /// prefab.
    /// </summary>
    [TargetRpc]
    private void TargetCreatePick(NetworkConnectionToClient conn, Vector3 pos)
    {
        try
        {
            var flameSwordPickFrostValue = avatar.GetCustomStatUnsafe("FLAMESWORDFROST");
            FlameSwordPickLocal newPick = Instantiate(flameSwordPickFrostValue > 0 ? flameSwordPickPrefab_Frost : flameSwordPickPrefab, pos, Quaternion.identity).GetComponent<FlameSwordPickLocal>();
            int fastFallRate = avatar.GetCustomStatUnsafe("FLAMESWORDFASTFALL");
            newPick.Initialize(this, pos, fastFallRate);
            pickList.Add(newPick);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Scales the fire or ice damage stat by FLAMESWORDDAMAGE, then by damagePercent, then applies
    /// the luck bonus. For example, 100 fire, +20 and 150 give 180, and a lucky sword gets ×1.33 =
    /// 239.4.
    /// </summary>
    public float GetDamage(bool luck)
    {
        bool isFlameSwordFrost = avatar.GetCustomStatUnsafe("FLAMESWORDFROST") > 0;

        float dmgPlus = avatar.GetCustomStatUnsafe("FLAMESWORDDAMAGE");
        float damage = avatar.GetCustomStat(isFlameSwordFrost ? ECustomStat.IceDamage : ECustomStat.FireDamage) * (1f + dmgPlus / 100f);

        damage *= damagePercent / 100f;

        if (luck)
        {
            damage *= 1.33f;
        }
        return damage;
    }

    [ClientRpc]
    private void RpcCreateFlameSwordAttackFx(Vector3 pos, float angle, bool luck)
    {
        if (avatar)
        {
            var prefab = luck ? flameSwordAttackFxPrefab_Lucky : flameSwordAttackFxPrefab;
            if (avatar.GetCustomStatUnsafe("FLAMESWORDFROST") > 0)
            {
                prefab = luck ? flameSwordAttackFxPrefab_Lucky_Frost : flameSwordAttackFxPrefab_Frost;
            }
            SpriteFx fx = SpriteFx.Pool.Spawn(prefab, pos, avatar.gameObject);
            fx.SetRotation(new Vector3(0, 0, angle));

            // When an observer camera exists, the effect's transparency mode depends on whether
            // the observed unit is this avatar.
            if (GameCamera.Instance && GameCamera.Instance.Observer)
            {
                int showType = GameCamera.Instance.Observer.netId == avatar.netId ? (int)SpriteFx.EShowType.My : (int)SpriteFx.EShowType.Others;
                fx.SetTransparentOnMultiplayer(true, showType);
            }
        }
    }

    #region Interface Methods

    public Sprite GetIcon()
    {
        return icon;
    }

    public string GetNameString()
    {
        return KeywordDatabase.Convert(flameSwordSkillNameString.ToString(), true, true);
    }

    public string GetEffectString()
    {
        return KeywordDatabase.Convert(flameSwordSkillEffectString.ToString(), true, true);
    }

    public string GetEffectHeaderString()
    {
        return KeywordDatabase.Convert(flameSwordSkillEffectHeaderString.ToString(), true, true);
    }

    public string GetEffectValueString()
    {
        var fireDamageEntity = KeywordDatabase.GetEntity("FireDamage");
        var keywordParam = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", fireDamageEntity.Name),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercent.ToString())
        };
        return Loc.Convert(flameSwordSkillEffectValueString.ToString(), keywordParam);
    }

    /// <summary>
    /// There is no fixed cooldown; progress comes only from GetCooldownRatio.
    /// </summary>
    public float GetCooldownTime()
    {
        return 0f;
    }

    /// <summary>
    /// Returns the entry nearest to expiring divided by rechargeTime; for example, {15, 6} with 20
    /// gives 0.3. An empty queue gives 0.
    /// </summary>
    public float GetCooldownRatio()
    {
        if (rechargeQueue.Count > 0)
        {
            float minTime = float.MaxValue;
            foreach (var time in rechargeQueue)
            {
                if (time < minTime) minTime = time;
            }
            return minTime / rechargeTime;
        }
        return 0f;
    }

#endregion

    [SyncVar(hook = "OnFrostSwordStateChanged")]
    public bool isFrostSword;
    public bool NetworkisFrostSword { get => isFrostSword; set => GeneratedSyncVarSetter(value, ref isFrostSword, 256uL, OnFrostSwordStateChanged); }

    /// <summary>
    /// Drops destroyed images, then adds or removes images until their number equals the new count.
    /// New images get random offsets up to 0.25 and speeds from 9 to 16. Removal takes the oldest
    /// first, at index 0, with a disappear effect. The label shows the resulting image count.
    /// </summary>
    private void OnCurrentSwordChanged(int oldValue, int newValue)
    {
        for (int i = swordImages.Count - 1; i >= 0; i--)
        {
            if (swordImages[i] == null)
            {
                swordImages.RemoveAt(i);
            }
        }

        int flameSwordFrostValue = avatar.GetCustomStatUnsafe("FLAMESWORDFROST");
        bool isFlameSwordFrost = flameSwordFrostValue > 0;

        while (swordImages.Count < newValue)
        {
            FlameSwordImage newImg = Instantiate(isFlameSwordFrost ? swordImagePrefab_Frost : swordImagePrefab, transform).GetComponent<FlameSwordImage>();
            newImg.offset = Random.insideUnitCircle * .25f;
            newImg.speed = Random.Range(9f, 16f);
            swordImages.Add(newImg);
        }

        while (swordImages.Count > newValue)
        {
            var effectPrefab = isFlameSwordFrost ? flameSwordDisappearFxPrefab_Frost : flameSwordDisappearFxPrefab;
            if (effectPrefab)
            {
                SpriteFx.Pool.Spawn(effectPrefab, swordImages[0].transform.position);
            }
            GameObject.Destroy(swordImages[0].gameObject);
            swordImages.RemoveAt(0);
        }

        swordCountText.text = swordImages.Count.ToString();
    }

    /// <summary>
    /// Returns keyword pairs that always use the fire damage tag, whatever the frost state.
    /// </summary>
    public List<(string, string)> ConvertValue()
    {
        List<(string, string)> result = new List<(string, string)>();

        result.Add(("ELEMENTAL", "<tag=FireDamage>"));
        result.Add(("VALUE", damagePercent.ToString()));

        return result;
    }

    /// <summary>
    /// Picks that are not yet picked are rebuilt from the new prefab and copy their state through
    /// CopyOrigin; picked ones are kept as they are.
    /// </summary>
    private void OnFrostSwordStateChanged(bool oldValue, bool newValue)
    {
        isFrostSword = newValue;

        GameObject pickPrefab = isFrostSword ? flameSwordPickPrefab_Frost : flameSwordPickPrefab;
        GameObject imagePrefab = isFrostSword ? swordImagePrefab_Frost : swordImagePrefab;

        List<FlameSwordPickLocal> pickCloned = new List<FlameSwordPickLocal>(pickList.ToArray());
        pickList.Clear();
        for (int i = 0; i < pickCloned.Count; ++i)
        {
            FlameSwordPickLocal pick = pickCloned[i];
            if (pick.IsPicked)
            {
                pickList.Add(pick);
                continue;
            }

            FlameSwordPickLocal newPick = Instantiate(pickPrefab, pick.transform.position, Quaternion.identity).GetComponent<FlameSwordPickLocal>();
            newPick.CopyOrigin(pick);

            pickList.Add(newPick);
            Destroy(pick.gameObject);
            // Removing with i-- keeps the index aligned; only the local copy changes, not
            // pickList.
            pickCloned.RemoveAt(i--);
        }

        // Every image is rebuilt and keeps its offset and speed. Positions are not carried over,
        // so Update eases the new images back to the anchor.
        List<FlameSwordImage> imgCloned = new List<FlameSwordImage>(swordImages.ToArray());
        swordImages.Clear();
        for (int i = 0; i < imgCloned.Count; ++i)
        {
            FlameSwordImage img = imgCloned[i];
            FlameSwordImage newImg = Instantiate(imagePrefab, transform).GetComponent<FlameSwordImage>();
            newImg.offset = img.offset;
            newImg.speed = img.speed;
            swordImages.Add(newImg);
            Destroy(img.gameObject);
            imgCloned.RemoveAt(i--);
        }
    }
}
