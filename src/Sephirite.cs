/*
 * Networked reward chest that, once its owning player opens it, rolls a seeded list of item
 * rewards on the server and syncs that list to clients. SephiriteSpawner passes a seed through
 * Initialize before spawning. GenerateItems builds per-rarity weighted pools from the actor's
 * unlocked charms and stone tablets and draws from them with a System.Random seeded by
 * CurrentSeed. It then sets isGenerated, so later calls return early. Reroll spends a free reroll
 * or a dice, shifts the seed and regenerates. Client requests go through Mirror commands, the
 * player takes the result via AcquireSephiriteReward, and AcquireAndDestroy removes the chest.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Sephirite : NetworkBehaviour
{
    /// <summary>
    /// Type selects the rarity table in RarityDice and decides whether charms, stone tablets or
    /// both make up the pool.
    /// </summary>
    public enum Type
    {
        NORMAL, BIG, BOSS, TABLET, CHARM, TABLET_BOSS
    }

    [Header("Sephirite")]
    public Type type = Type.NORMAL;
    public bool isSkipOpenAnimation = false;
    public StudioEventEmitter interactSoundEvent;

    /// <summary>
    /// Rotation pushed from the server; the hook forwards each new value to
    /// OnRotationChangedClientside on clients.
    /// </summary>
    [SyncVar(hook = nameof(HookRotation))]
    public int rotation;
    /// <summary>
    /// Writing through this property rather than the field marks dirty bit 1 so the value is sent,
    /// and runs HookRotation.
    /// </summary>
    public int Networkrotation { get => rotation; set => GeneratedSyncVarSetter(value, ref rotation, 1uL, HookRotation); }

    /// <summary>
    /// Set at the end of GenerateItems; while true, GenerateItems returns without touching rewards,
    /// so only Reroll can replace the list.
    /// </summary>
    [SyncVar]
    public bool isGenerated = false;

    /// <summary>
    /// Set by AcquireAndDestroy; once true, GenerateItems does nothing.
    /// </summary>
    [SyncVar]
    public bool isAcquired = false;
    private Interactable interactable;

    [Header("Minimap Element")] 
    public string minimapElementName = "Sephirite";
    /// <summary>
    /// Filled only on the server, one entry per drawn item together with its generated instance id;
    /// Mirror syncs the contents to clients.
    /// </summary>
    public readonly SyncList<SephiriteRewardMetadata> rewards = new SyncList<SephiriteRewardMetadata>();
    /// <summary>
    /// Seed for the reward roll, set by Initialize and raised by 10000 on each successful reroll,
    /// so the same seed and the same pools give the same draw.
    /// </summary>
    public int CurrentSeed { get; private set; }
    public IList<SephiriteRewardMetadata> Rewards => rewards;

    /// <summary>
    /// 새로운 아이템 생성시 체크할 최대 숫자.
    /// </summary>
    public Queue<int> appearedItems = new Queue<int>();

    /// <summary>
    /// Length the appearedItems history is trimmed to; ids still in it are skipped when pools are
    /// built. A TABLET_BOSS roll in WEAKBOSSTABLET mode uses 2 instead.
    /// </summary>
    public int appearLimit = 10;

    public event Action<int> OnRotationChangedClientside;

    /// <summary>
    /// Looked up in Awake; its body renderer is hidden for players who do not own this instance.
    /// </summary>
    private TopdownActorRenderingMetadata topdownActor;

    /// <summary>
    /// 리롤 횟수
    /// </summary>
    [SyncVar(hook = nameof(HookFreeRerollCount))]
    public int freeRerolledCounter = 0;
    /// <summary>
    /// Dirty bit 8 marks this SyncVar; the hook raises OnFreeRerollCountChanged on clients.
    /// </summary>
    public int NetworkfreeRerolledCounter { get => freeRerolledCounter; set => GeneratedSyncVarSetter(value, ref freeRerolledCounter, 8uL, HookFreeRerollCount); }

    public event Action<int> OnFreeRerollCountChanged;

    /// <summary>
    /// Interactable must sit on the same object; Awake subscribes to it and OnDestroy unsubscribes.
    /// </summary>
    private void Awake()
    {
        topdownActor = this.GetComponent<TopdownActorRenderingMetadata>();
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
        // The minimap icon is removed only while a UIManager instance exists.
        if(UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(this.transform);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Each chest is spawned with one player as owner. On other clients it cannot be interacted
        // with and its body is hidden, and only the owner gets a minimap icon.
        if (!isOwned)
        {
            interactable.enabled = false;
            if(topdownActor && topdownActor.bodyRenderer)
            {
                topdownActor.bodyRenderer.enabled = false;
            }
        }
        else
        {
            if(UIManager.Instance && !string.IsNullOrEmpty(minimapElementName))
            {
                UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(this.transform, minimapElementName);
            }
        }
    }

    /// <summary>
    /// Must run on the server before GenerateItems; SephiriteSpawner passes its own RandomID plus
    /// the owner's RandomID.
    /// </summary>
    public void Initialize(int seed)
    {
        CurrentSeed = seed;
    }

    public void Reroll(GameObject actor)
    {
        // The server rerolls in place; a client goes through CmdReroll, which as a default Command
        // requires the caller to own this object.
        if (isServer)
        {
            LocalReroll(actor);
        }
        else
        {
            CmdReroll(actor);
        }
    }

    [Command]
    private void CmdReroll(GameObject actor)
    {
        LocalReroll(actor);
    }

    [Server]
    private void LocalReroll(GameObject actor)
    {
        // Free rerolls come first: while freeRerolledCounter is below the player's FREEITEMREROLL
        // stat the counter goes up. After that, each reroll costs one dice. Example: with a stat
        // of 2, the first two rerolls are free and the third takes a dice if rerollDice > 0,
        // otherwise nothing changes. A non-PlayerAvatar actor never rerolls.
        bool isRerollable = false;
        var playerAvatar = actor.GetComponent<PlayerAvatar>();
        if (playerAvatar)
        {
            int freeRerollable = playerAvatar.GetCustomStatUnsafe("FREEITEMREROLL");
            if (freeRerolledCounter < freeRerollable)
            {
                NetworkfreeRerolledCounter = freeRerolledCounter + 1;
                isRerollable = true;
            }
            else
            {
                if(playerAvatar.rerollDice > 0)
                {
                    playerAvatar.AddDice(-1);
                    isRerollable = true;
                }
            }
        }

        if(isRerollable)
        {
            Debug.Log("Reroll Sephirite Reward");
            // Clearing isGenerated is required or GenerateItems would return at once. The seed
            // step gives a different but reproducible draw, and isAcquired still blocks
            // regeneration.
            isGenerated = false;
            rewards.Clear();
            CurrentSeed = CurrentSeed + 10000;
            GenerateItems(actor);
        }
    }

    [Server]
    public void GenerateItems(GameObject actor)
    {
        // Both guards make repeated calls harmless: reopening keeps the first list, and an
        // acquired chest never refills.
        if (isGenerated == true)
        {
            return;
        }
        if(isAcquired)
        {
            return;
        }
        Debug.Log($"Sephirite Seed : {CurrentSeed}");
        // Every random draw below comes from this one generator, in order: tablet roll, rarities,
        // picks and instance ids. Changing the order of calls changes what a seed produces.
        System.Random rand = new System.Random(CurrentSeed);
        //랜덤생성
        UnitAvatar playerData = actor.GetComponent<UnitAvatar>();
        PlayerSpawner playerSpawner = actor.GetComponent<PlayerSpawner>();
        // Every listed type sets 5, so the starting 3 is only kept for a value outside the enum.
        int itemCount = 3;
        switch (type)
        {
            case Type.NORMAL:
                itemCount = 5;
                break;
            case Type.BIG:
                itemCount = 5;
                break;
            case Type.BOSS:
                itemCount = 5;
                break;
            case Type.TABLET:
                itemCount = 5;
                break;
            case Type.CHARM:
                itemCount = 5;
                break;
            case Type.TABLET_BOSS:
                itemCount = 5;
                break;
        }
        // DIZZINESS hard mode lowers the count and EXTRAITEMCHOICES raises it, e.g. 5 - 2 + 1 = 4
        // draws; a count of zero or less draws nothing.
        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("DIZZINESS", out int dizzinessLevel))
        {
            itemCount -= dizzinessLevel;
        }

        if (playerData)
        {
            itemCount += playerData.GetCustomStatUnsafe("EXTRAITEMCHOICES");
        }

        WeaponControllerSimple weaponController = playerData ? playerData.GetComponent<WeaponControllerSimple>() : null;

        //인벤에 확률적으로 생성.
        bool isTabletAvail = playerData ? playerData.GetCustomStat(ECustomStat.TABLET) > 0 : false;
        Dictionary<EItemRarity, WeightedItemSelector> availableItems = new Dictionary<EItemRarity, WeightedItemSelector>();
        // tabletRand picks the pools. Below 0.9 adds charms, and above 0.7 (with the tablet stat)
        // adds tablets, so 0.7 to 0.9 gives both. Tablet chests force 1 (tablets only); no tablet
        // stat, CHARM or BOSS force 0 (charms only). NextDouble is drawn even when overridden, so
        // the sequence stays aligned.
        double tabletRand = rand.NextDouble();
        if (type == Type.TABLET || type == Type.TABLET_BOSS)
        {
            tabletRand = 1f;
        }
        else if (!isTabletAvail || type == Type.CHARM || type == Type.BOSS)
        {
            tabletRand = 0f;
        }
        
        // Luck stat is a percentage; 25 becomes 0.25 before it reaches RarityDice.
        float luck = playerData ? playerData.GetCustomStat(ECustomStat.Luck) / 100f : 0f;

        //유니크템 인벤 풀 가능 템에서 제거용
        var excludedItemList = new List<ItemEntity>();

        if (tabletRand < 0.9)
        {
            // Works on a copy of the actor's unlocked charm ids; ids not found in ItemDatabase are
            // skipped.
            List<int> charms = new List<int>(playerSpawner.unlockedCharms);
            for (int i = 0; i < charms.Count; i++)
            {
                int entityId = charms[i];
                ItemEntity entity = ItemDatabase.FindItemById(entityId);
                if (entity)
                {
                    if (appearedItems.Contains(entity.id))
                    {
                        continue;
                    }
                    //듀얼템은 혼자서 못나옴.
                    if (entity.isDual)
                    {
                        // A dual item joins the pool only if, for each of its categories, the
                        // player has an enabled combo effect with a last applied count above zero;
                        // without playerData the check passes.
                        bool isMeetPair = true;
                        foreach (string categoryId in entity.categories)
                        {
                            if(playerData)
                            {
                                var existItem = playerData.Inventory.FindComboEffect(categoryId);
                                //갖고있지 않거나 있어도 비활성 or 갯수 0이하 이면 안됨.
                                if (existItem == null || !existItem.isEnabled || existItem.lastAppliedComboEffectCount <= 0)
                                {
                                    isMeetPair = false;
                                    break;
                                }
                            }
                        }
                        if (!isMeetPair)
                        {
                            Debug.Log($"{entity} 거름 : 연결된 카테고리 조건을 충족하지 못함");
                            continue;
                        }
                    }

                    Charm_Basic charmComponent;
                    // Only entities whose prefab carries a Charm_Basic are considered as charms.
                    if (entity.resourcePrefab && entity.resourcePrefab.TryGetComponent(out charmComponent))
                    {
                        // For an item already owned, its connected unique items are queued for
                        // removal from the pools. With uniquePairCount above zero, it stays
                        // available unless the owned copy is at maxLevel. Otherwise an owned
                        // unique item is left out.
                        if (playerData && playerData.Inventory.HasItem(entity, out var slotType, out var index, out var subIndex))
                        {
                            //이미 보유중인 유니크템의 조건 값이 가진 유니크 팩터들.
                            if (charmComponent.isUniqueEffect && charmComponent.connectedUniqueItems.Count > 0)
                            {
                                excludedItemList.AddRange(charmComponent.connectedUniqueItems);
                            }

                            //유니크템 페어 개수가 넘어서진 경우. 마지막 단계까지 업뎃or 유니크템 페어 같은 아이템이 보유되어있는 지 검사.
                            if (playerData.Inventory.uniquePairCount > 0)
                            {
                                Charm_Basic existCharm = null;
                                foreach (var hasItem in playerData.Inventory.charms.Values)
                                {
                                    if (hasItem
                                        && hasItem.Item != null && hasItem.Item.EntityID == entity.id)
                                    {
                                        existCharm = hasItem;
                                        break;
                                    }
                                }

                                if (existCharm && existCharm.DisplayedLevel >= existCharm.maxLevel)
                                {
                                    //강화가 풀로된 유니크템이라면? 제외.
                                    continue;
                                }
                            }
                            //이미 보유중인 아이템이 유니크 템이라면? 제외.
                            else if (charmComponent.isUniqueEffect)
                            {
                                continue;
                            }
                        }

                        if (entity.cannotBeReward)
                        {
                            continue;
                        }

                        // Weight comes from the inventory. A weapon-related charm is added only
                        // when its relatedWeapon matches the weapon type currently held.
                        int entityWeight = playerData.Inventory.GetItemDropWeight(entity);
                        if (!charmComponent.isWeaponRelatedCharm || (weaponController && weaponController.currentWeapon && charmComponent.relatedWeapon == weaponController.currentWeapon.weaponType))
                        {
                            // Pools are created per rarity on first use, so a rarity without
                            // candidates has no key.
                            if (!availableItems.ContainsKey(entity.rarity))
                            {
                                availableItems.Add(entity.rarity, new WeightedItemSelector());
                            }

                            availableItems[entity.rarity].AddItem(new WeightedItem(entity, entityWeight));
                        }
                    }
                }
            }
        }

        //유니크템 인벤 풀 가능 템에서 제거.
        foreach (var uniqueItem in excludedItemList)
        {
            Debug.LogWarning("연결된 유니크템 풀에서 안나오게 : " + uniqueItem);
            // Removal runs after every charm has been added, so a connected unique item is pulled
            // no matter which charm was visited first.
            if(availableItems.ContainsKey(uniqueItem.rarity))
            {
                availableItems[uniqueItem.rarity].RemoveItem(uniqueItem.id);
            }
        }

        if (type == Type.TABLET || type == Type.TABLET_BOSS || (tabletRand > 0.7 && isTabletAvail))
        {
            List<int> tablets = new List<int>(playerSpawner.unlockedStoneTablets);
            for (int i = 0; i < tablets.Count; i++)
            {
                int entityId = tablets[i];
                ItemEntity entity = ItemDatabase.FindItemById(entityId);
                if (entity)
                {
                    if (appearedItems.Contains(entity.id))
                    {
                        Debug.Log($"{entity} 거름 : 이전 10개템 목록에 포함되기 때문에");
                        continue;
                    }
                    if (!availableItems.ContainsKey(entity.rarity))
                    {
                        availableItems.Add(entity.rarity, new WeightedItemSelector());
                    }

                    // Tablets carry a fixed weight of 2 and, unlike charms, are not checked for
                    // ownership or cannotBeReward.
                    availableItems[entity.rarity].AddItem(new WeightedItem(entity, 2));
                }
            }
        }



        // Each pass rolls a rarity, draws one item from that pool and removes it, so no item
        // repeats within one chest. The loop ends early once every pool is empty.
        for (int i = 0; i < itemCount; i++)
        {
            bool hasAnyItems = false;
            foreach (var selector in availableItems.Values)
            {
                if (selector.HasItems())
                {
                    hasAnyItems = true;
                    break;
                }
            }
            if (!hasAnyItems)
            {
                break;
            }
            int appearLimit = this.appearLimit;
            EItemRarity rarity;
            if (type == Type.TABLET_BOSS)
            {
                //런들까지 떨구는 보스는 특별하게.
                if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("WEAKBOSSTABLET", out int fallingRunes))
                {
                    appearLimit = 2;
                    if (fallingRunes == 2)
                    {
                        rarity = EItemRarity.Common;
                    }
                    else
                    {
                        rarity = EItemRarity.Uncommon;
                    }
                    if (!availableItems.ContainsKey(rarity) || !availableItems[rarity].HasItems())
                    {
                        break;
                    }
                }
                else
                {
                    rarity = RarityDice(type, rand, luck);
                    if (!availableItems.ContainsKey(rarity) || !availableItems[rarity].HasItems())
                    {
                        // A roll landing on a missing or empty rarity is retried with a fresh
                        // roll; undoing the increment keeps it from using up a draw.
                        i--;
                        continue;
                    }
                }
            }
            else
            {
                rarity = RarityDice(type, rand, luck);
                if (!availableItems.ContainsKey(rarity) || !availableItems[rarity].HasItems())
                {
                    i--;
                    continue;
                }
            }
            WeightedItem chosenItem = availableItems[rarity].GetRandom(rand);
            availableItems[rarity].RemoveItem(chosenItem.item.id);
            // The instance id also comes from rand, so it is reproducible from the seed.
            int instanceID = ItemDatabase.GenerateInstanceID(rand);
            rewards.Add(new SephiriteRewardMetadata(instanceID, chosenItem.item.id));
            // History persists across generations of this instance, including rerolls, so recently
            // shown items are kept out of the next pools; the oldest id is dropped whenever the
            // count passes the limit in force.
            appearedItems.Enqueue(chosenItem.item.id);
            if (appearedItems.Count > appearLimit)
            {
                appearedItems.Dequeue();
            }
        }
        // Set even when fewer than itemCount items could be drawn.
        isGenerated = true;
    }

    public static EItemRarity RarityDice(Type type, System.Random rand, float luck)
    {
        // Chooses base weights for BIG, BOSS, or a default set for every other type.
        // ItemDatabase.CalculateLuck folds luck and the _ATTACK values into three weights, and
        // GetRandomRarity rolls with the shared rand, advancing the generator GenerateItems uses.
        float common;
        float uncommon;
        float rare;
        float uncommon_ATTACK;
        float veryRare;
        float rare_ATTACK;
        float epic;
        float veryRare_ATTACK;
        float epic_ATTACK;

        switch (type)
        {
            case Type.BIG:
                common = 0.17f;
                uncommon = 0.52f;
                rare = 0.3f;
                veryRare = 0.08f;
                epic = 0.015f;

                uncommon_ATTACK = 0.03f;
                rare_ATTACK = 0.1f;
                veryRare_ATTACK = 0.27f;
                epic_ATTACK = 0.53f;
                break;
            case Type.BOSS:
                common = 0.21f;
                uncommon = 0.48f;
                rare = 0.3f;
                veryRare = 0.1f;
                epic = 0.02f;

                uncommon_ATTACK = 0.07f;
                rare_ATTACK = 0.13f;
                veryRare_ATTACK = 0.28f;
                epic_ATTACK = 0.56f;
                break;
            default:
                common = 0.33f;
                uncommon = 0.43f;
                rare = 0.55f;
                veryRare = 0.02f;
                epic = 0f;

                uncommon_ATTACK = 0.005f;
                rare_ATTACK = 0.03f;
                veryRare_ATTACK = 0.08f;
                epic_ATTACK = 0.18f;
                break;
        }

        ItemDatabase.CalculateLuck(luck, 
            common, uncommon, rare, veryRare, veryRare_ATTACK, epic_ATTACK, 
            epic, uncommon_ATTACK, rare_ATTACK, out float calcCommon, out float calcUncommon, out float calcRare);
        return ItemDatabase.GetRandomRarity(rand, calcCommon, calcUncommon, calcRare);
    }

    public void Destroy()
    {
        // The server destroys directly; a client goes through CmdDestroy, which requires
        // ownership.
        if (isServer)
        {
            NetworkServer.Destroy(this.gameObject);
        }
        else
        {
            CmdDestroy();
        }
    }

    [Command]
    private void CmdDestroy()
    {
        NetworkServer.Destroy(this.gameObject);
    }

    private void HandleInteraction(GameObject actor)
    {
        if (!actor.TryGetComponent<PlayerAvatar>(out var playerAvatar))
        {
            return;
        }

        // Ignores actors that are not a PlayerAvatar or whose connection differs from this
        // object's owning connection.
        if(playerAvatar.connectionToClient != connectionToClient)
        {
            return;
        }

        // An already generated chest is handed over at once. Otherwise the server generates in
        // place, while a client sends CmdGenerateItemForOpen before AcquireSephiriteReward.
        if (isGenerated)
        {
            playerAvatar.AcquireSephiriteReward(this);
        }
        else
        {
            if (isServer)
            {
                GenerateItems(actor);
                playerAvatar.AcquireSephiriteReward(this);
            }
            else
            {
                CmdGenerateItemForOpen(actor);
                playerAvatar.AcquireSephiriteReward(this);
            }
        }
    }

    public void Rotate(int rotation)
    {
        if (isServer)
        {
            this.Networkrotation = rotation;
        }
        else
        {
            CmdRotate(rotation);
        }
    }

    /// <summary>
    /// Unlike the other commands here, requiresAuthority = false lets any client set the rotation.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdRotate(int rotation)
    {
        this.Networkrotation = rotation;
    }

    /// <summary>
    /// 아이템 없으면 랜덤생성.
    /// </summary>
    [Command]
    public void CmdGenerateItemForOpen(GameObject actor)
    {
        GenerateItems(actor);
    }

    [Server]
    public void AcquireAndDestroy()
    {
        // isAcquired blocks any further GenerateItems call on this object before it is destroyed.
        isAcquired = true;
        NetworkServer.Destroy(this.gameObject);
    }

    /// <summary>
    /// Hooks run when the synced value changes and pass only the new value on.
    /// </summary>
    private void HookRotation(int oldValue, int newValue)
    {
        OnRotationChangedClientside?.Invoke(newValue);
    }


    private void HookFreeRerollCount(int oldValue, int newValue)
    {
        OnFreeRerollCountChanged?.Invoke(newValue);
    }
}
