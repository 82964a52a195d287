/*
 * Adds shop trading, invulnerability and invincibility state, leader links, emoji and speech
 * bubbles, battle counting, guarding, effect HUD messages, sub-shield layout and move-effect
 * selection to UnitAvatar. Actions that change shared state run on the server: a public entry
 * point calls the server method directly when isServer is true, and otherwise sends a Command that
 * calls the same method. Counter and parry invincibility, protect, invulnerable and battle state
 * are counters, so each Start needs a matching Stop. Effect HUD calls raise local events for the
 * host's own unit and send TargetRpcs to other owning clients. Sync hooks create or remove UI and
 * effects when synced values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.VFX;
using ColorUtility = UnityEngine.ColorUtility;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using Application = UnityEngine.Device.Application;

public partial class UnitAvatar : CombatBehaviour, IRandomID
{
    /// <summary>
    /// Client-to-server entry for selling, which only forwards to ServerSellToShop.
    /// </summary>
    [Command]
    void CmdSellToShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y)
    {
        ServerSellToShop(shop, safe, x, y);
    }

    [Server]
    void ServerSellToShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y)
    {
        // If no item sits at (x, y), nothing happens and no money moves.
        var item = Inventory.FindItem(x, y);
        if (item != null)
        {
            // The price depends on both the shop's and the seller's Negotiation stat.
            int sellPrice = ItemDatabase.GetItemSellPrice(item.Entity, shop.GetCustomStat(ECustomStat.Negotiation), GetCustomStat(ECustomStat.Negotiation));
            // The shop's money goes down and the seller's goes up by the same amount before the
            // item is taken from the inventory.
            shop.SubMoney(sellPrice);
            AddMoney(sellPrice);

            // The instance ID and entity are read before the quantity is decreased, so the later
            // steps use the values from before the decrease.
            var instanceID = item.InstanceID;
            var entity = item.Entity;
            
            Inventory.DecreaseItemQuantity(x, y, 1);
            
            // Exactly one unit moves into the safe, and it keeps the sold item's instance ID.
            safe.AddItem(new ItemMetadata(instanceID, entity.id, 1));
            OnSellItemServerside?.Invoke(entity, 1);
            
            if (DungeonManager.Instance)
            {
                // The dungeon manager is told about the instance ID only when a dungeon manager
                // exists.
                DungeonManager.Instance.UnboundOnServer(instanceID);
            }
        }
    }

    /// <summary>
    /// The host runs the purchase directly; a client sends a Command, and the server then runs the
    /// same logic.
    /// </summary>
    public void BuyFromShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y, sbyte myInventoryX, sbyte myInventoryY)
    {
        if (isServer)
        {
            ServerBuyFromShop(shop, safe, x, y, myInventoryX, myInventoryY);
            return;
        }
        
        CmdBuyFromShop(shop, safe, x, y, myInventoryX, myInventoryY);
    }
    
    [Command]
    void CmdBuyFromShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y, sbyte myInventoryX, sbyte myInventoryY)
    {
        ServerBuyFromShop(shop, safe, x, y, myInventoryX, myInventoryY);
    }

    [Server]
    void ServerBuyFromShop(UnitAvatar shop, GridInventory safe, sbyte x, sbyte y, sbyte myInventoryX, sbyte myInventoryY)
    {
        // (x, y) is a cell in the shop's safe grid, while myInventoryX/Y is the cell the buyer
        // asked for in their own inventory.
        var item = safe.FindItem(x, y);
        if (item != null)
        {
            var itemEntity = item.Entity;
            // Three-state result: 0 means no room and the purchase aborts, 1 means the unit stacks
            // onto an existing slot, 2 means it takes a new slot. For 2, the slot is the requested
            // cell, or any free cell when the position is -1/-1.
            var sameItemCanExistsInOtherSlot = 0;
            
            var stackAble = ItemDatabase.MaxStackCount(itemEntity.type);
            
            // HasItem also reports where an existing copy sits and how many it holds.
            if (Inventory.HasItem(itemEntity, out var existSlotX, out var existSlotY, out var existQuantity))
            {
                // Example: max stack 5 and 3 already held, so the unit joins that slot and the
                // requested cell is ignored. With a max stack of 1, or a full stack, the code
                // falls to the new-slot rules below.
                if (stackAble > 1 && stackAble > existQuantity)
                {
                    sameItemCanExistsInOtherSlot = 1;
                    myInventoryX = existSlotX;
                    myInventoryY = existSlotY;
                }
                else
                {
                    // For a held charm: uniquePairCount above zero allows any free cell. Otherwise
                    // TryGetUniqueEffect must return false. If it returns true while
                    // uniquePairCount is zero, the result stays 0 and the purchase aborts.
                    if (itemEntity.type == EItemType.Charm)
                    {
                        if (Inventory.uniquePairCount > 0)
                        {
                            sameItemCanExistsInOtherSlot = 2;
                            myInventoryX = -1;
                            myInventoryY = -1;
                        }
                        else if (Inventory.TryGetUniqueEffect(itemEntity, out var effect) == false)
                        {
                            sameItemCanExistsInOtherSlot = 2;
                            // An occupied requested cell turns into -1/-1, so AddItem picks the
                            // cell instead.
                            if (Inventory.FindItem(new ItemPosition(myInventoryX, myInventoryY)) != null)
                            {
                                myInventoryX = -1;
                                myInventoryY = -1;
                            }
                        }
                    }
                    else
                    {
                        sameItemCanExistsInOtherSlot = 2;
                        if (Inventory.FindItem(new ItemPosition(myInventoryX, myInventoryY)) != null)
                        {
                            myInventoryX = -1;
                            myInventoryY = -1;
                        }
                    }
                }
            }
            else
            {
                // With no copy held, a free slot for this item type allows the purchase. The
                // requested cell itself is still checked separately below.
                if (Inventory.GetEmptySlotCount(itemEntity.type) > 0)
                {
                    sameItemCanExistsInOtherSlot = 2;
        
                    if (Inventory.FindItem(new ItemPosition(myInventoryX, myInventoryY)) != null)
                    {
                        myInventoryX = -1;
                        myInventoryY = -1;
                    }
                }
                else if (itemEntity.type == EItemType.Charm)
                {
                    if (Inventory.uniquePairCount > 0)
                    {
                        sameItemCanExistsInOtherSlot = 2;
                        myInventoryX = -1;
                        myInventoryY = -1;
                    }
                }
            }

            // This check runs before any money changes hands, so a failed purchase costs nothing.
            if (sameItemCanExistsInOtherSlot == 0)
            {
                Debug.LogError("Buy Failed : Inventory Full");
                return;
            }
            
            var buyPrice = ItemDatabase.GetItemBuyPrice(item.Entity, shop.GetCustomStat(ECustomStat.Negotiation), GetCustomStat(ECustomStat.Negotiation));
            // GiveMoney is called with the shop and the buy price, which uses the same two
            // Negotiation stats as selling.
            GiveMoney(shop, buyPrice);

            {
                // The bought unit keeps the instance ID it had in the safe.
                var instanceID = item.InstanceID;
                safe.DecreaseItemQuantity(x, y, 1);
                
                // -1/-1 means no cell was fixed: AddItem chooses one. Any other pair is placed
                // exactly at that position.
                if (myInventoryX == -1 && myInventoryY == -1)
                {
                    Inventory.AddItem(new ItemMetadata(instanceID, itemEntity.id, 1));
                }
                else
                {
                    Inventory.AddItemAtPosition(new ItemMetadata(instanceID, itemEntity.id, 1), new ItemPosition(myInventoryX, myInventoryY));
                }
            }
        }
    }

    /// <summary>
    /// Client-only, and unlike BuyFromShop it sends no Command: the whole purchase runs on the
    /// calling client against the shop's replenishments list.
    /// </summary>
    [Client]
    public void BuyReplenishmentFromShop(UnitAI_NewBasic shop, int idx, int myInventoryX, int myInventoryY)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void UnitAvatar::BuyReplenishmentFromShop(UnitAI_NewBasic,System.Int32,System.Int32,System.Int32)' called when client was not active");
            return;
        }
        // An index outside the list is logged and ignored.
        if (idx < 0 || idx >= shop.replenishments.Count)
        {
            Debug.LogError("BuyReplenishmentFromShop : idx is out of range");
            return;
        }
        var item = shop.replenishments[idx];
        // A null entry or one already marked purchased returns quietly, so the same entry cannot
        // be bought twice through this method.
        if (item == null || item.purchased == true)
        {
            return;
        }
        
        var itemEntity = ItemDatabase.FindItemById(item.entityID);
        if (itemEntity == null)
        {
            Debug.LogError("BuyReplenishmentFromShop : itemEntity is null");
            return;
        }
            
        // Uses the same slot rules as ServerBuyFromShop (0 abort, 1 stack, 2 new slot), applied to
        // int coordinates.
        var sameItemCanExistsInOtherSlot = 0;
            
        var stackAble = ItemDatabase.MaxStackCount(itemEntity.type);
            
        if (Inventory.HasItem(itemEntity, out var existSlotX, out var existSlotY, out var existQuantity))
        {
            if (stackAble > 1 && stackAble > existQuantity)
            {
                sameItemCanExistsInOtherSlot = 1;
                myInventoryX = existSlotX;
                myInventoryY = existSlotY;
            }
            else
            {
                if (itemEntity.type == EItemType.Charm)
                {
                    if (Inventory.uniquePairCount > 0)
                    {
                        sameItemCanExistsInOtherSlot = 2;
                        myInventoryX = -1;
                        myInventoryY = -1;
                    }
                    else if (Inventory.TryGetUniqueEffect(itemEntity, out var effect) == false)
                    {
                        sameItemCanExistsInOtherSlot = 2;
                        if (Inventory.FindItem(new ItemPosition(myInventoryX, myInventoryY)) != null)
                        {
                            myInventoryX = -1;
                            myInventoryY = -1;
                        }
                    }
                }
                else
                {
                    sameItemCanExistsInOtherSlot = 2;
                    if (Inventory.FindItem(new ItemPosition(myInventoryX, myInventoryY)) != null)
                    {
                        myInventoryX = -1;
                        myInventoryY = -1;
                    }
                }
            }
        }
        else
        {
            if (Inventory.GetEmptySlotCount(itemEntity.type) > 0)
            {
                sameItemCanExistsInOtherSlot = 2;
        
                if (Inventory.FindItem(new ItemPosition(myInventoryX, myInventoryY)) != null)
                {
                    myInventoryX = -1;
                    myInventoryY = -1;
                }
            }
            else if (itemEntity.type == EItemType.Charm)
            {
                if (Inventory.uniquePairCount > 0)
                {
                    sameItemCanExistsInOtherSlot = 2;
                    myInventoryX = -1;
                    myInventoryY = -1;
                }
            }
        }

        if (sameItemCanExistsInOtherSlot == 0)
        {
            Debug.LogError("Buy Failed : Inventory Full");
            return;
        }

        // The entry is marked purchased only after room is confirmed, and before payment.
        item.purchased = true;
        
        // The shop's Avatar supplies the shop's Negotiation stat and also receives the payment.
        var buyPrice = ItemDatabase.GetItemBuyPrice(itemEntity, shop.Avatar.GetCustomStat(ECustomStat.Negotiation), GetCustomStat(ECustomStat.Negotiation));
        GiveMoney(shop.Avatar, buyPrice);

        {
            if (myInventoryX == -1 && myInventoryY == -1)
            {
                var list = new List<ItemMetadata>
                {
                    new ItemMetadata(-1, itemEntity.id, 1)
                };
                
                // The metadata carries -1 as its instance ID, and a random int is passed alongside
                // it. UnityEngine.Random.Range excludes its int maximum, so int.MaxValue is never
                // drawn.
                Inventory.AddItemsWithGenerateInstanceID(UnityEngine.Random.Range(int.MinValue, int.MaxValue), list.ToArray());
            }
            else
            {
                // Same as the branch above, but the unit is placed at the chosen cell.
                Inventory.AddItemAtPositionWithGenerateInstanceID(UnityEngine.Random.Range(int.MinValue, int.MaxValue), new ItemMetadata(-1, itemEntity.id, 1), new ItemPosition(myInventoryX, myInventoryY));
            }
        }
    }
    
    /// <summary>
    /// 피격시 일정 시간동안 무적 판정이 들어갑니다.
    /// </summary>
    public void StartReviveInvulnerable()
    {
        // Only the timer's elapsed value is reset; its duration is left as it was set elsewhere.
        isReviveInvulnerable = true;
        reviveInvulnerableTimer.SetTimer(0f);
    }
    /// <summary>
    /// 이펙트 또는 에셋 셋팅을 위하여 일시적으로 인지되지 않는 무적 상태를 구현하고자 할 때 호출합니다.
    /// </summary>
    /// <param name="time">유지 시간</param>
    public void StartTempInvulnerable(float time = 0.5f)
    {
        isTempInvulnerable = true;
        tempInvulnerableTimer.SetTimer(0f);
        // The duration is set after the reset, so every call restarts the window with the given
        // length (0.5 seconds by default).
        tempInvulnerableTimer.time = time;
    }
    
    /// <summary>
    /// 강제로 다중 목숨 무적을 시작합니다. <br/>
    /// 강제로 무적을 끝내려면 <see cref="StopLifeInvincible"/>를 호출해야만 합니다.
    /// </summary>
    public void StartLifeInvincible()
    {
        // This is a flag, not a counter, so a second Start is logged and ignored, and a single
        // Stop clears it.
        if (isLifeInvincibleApplied)
        {
            Debug.LogError("이미 다중 목숨 무적이 활성화 되어 있는 상황입니다.");
            return;
        }
        
        isLifeInvincibleApplied = true;
    }

    /// <summary>
    /// 강제로 다중 목숨 무적을 제거합니다.
    /// </summary>
    public void StopLifeInvincible()
    {
        if (isLifeInvincibleApplied == false)
        {
            Debug.LogError("이미 다중 목숨 무적이 꺼져 있습니다.");
            return;
        }
        
        isLifeInvincibleApplied = false;
    }

    /// <summary>
    /// 회피/반격/쳐내기 무적을 활성화 합니다.
    /// </summary>
    /// <param name="invincibleType">타입</param>
    public void StartDodgeInvincible(EDodgeInvincibleType invincibleType)
    {
        switch (invincibleType)
        {
            case EDodgeInvincibleType.Dodge:
                // Dodge is a single flag, so one Stop clears it however many Starts came before.
                // Counter and Parry below are counters that need one Stop for each Start.
                isDodgeInvincibleApplied.SetValue(true);
                break;
            case EDodgeInvincibleType.Counter:
                // Assigning the Network-prefixed property rather than the field lets the value
                // sync and lets hooks run.
                NetworkisCounterInvincibleApplied = (sbyte)(isCounterInvincibleApplied + 1);
                break;
            case EDodgeInvincibleType.Parry:
                NetworkparryInvincibleApplied = (sbyte)(parryInvincibleApplied + 1);
                break;
        }
    }

    /// <summary>
    /// 회피/반격/쳐내기 무적을 비활성화 합니다.
    /// </summary>
    /// <param name="invincibleType">타입</param>
    public void StopDodgeInvincible(EDodgeInvincibleType invincibleType)
    {
        switch (invincibleType)
        {
            case EDodgeInvincibleType.Dodge:
                isDodgeInvincibleApplied.SetValue(false);
                break;
            case EDodgeInvincibleType.Counter:
                // If Stops outnumber Starts, the count can go below zero. HookParryInvincibleValue
                // only shows the effect when a count is above zero.
                NetworkisCounterInvincibleApplied = (sbyte)(isCounterInvincibleApplied - 1);
                break;
            case EDodgeInvincibleType.Parry:
                NetworkparryInvincibleApplied = (sbyte)(parryInvincibleApplied - 1);
                break;
        }
    }

    public void StartProtect()
    {
        // Nested counter: every StartProtect needs a matching StopProtect.
        protectCount++;
    }

    public void StopProtect()
    {
        protectCount--;
    }

    public void StartInvulnerable()
    {
        // Nested counter like protectCount: pair each Start with a Stop.
        invulnerableCount++;
    }

    public void StopInvulnerable()
    {
        invulnerableCount--;
    }
    
    /// <summary>
    /// Server-only. Setting the leader it already has returns early, so the follower lists don't
    /// get duplicate entries and the autoDisableLeaderOnDie argument is not stored.
    /// </summary>
    [Server]
    public void SetLeader(UnitAvatar leader, bool autoDisableLeaderOnDie = true)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::SetLeader(UnitAvatar,System.Boolean)' called when server was not active");
            return;
        }
        if (NetworkLeader == leader)
        {
            return;
        }

        var oldLeader = NetworkLeader;
        // The synced leader is set before OnChangeLeader runs, so handlers already see the new
        // leader.
        NetworkLeader = leader;
        
        OnChangeLeader(oldLeader, NetworkLeader);
        this.autoDisableLeaderOnDie = autoDisableLeaderOnDie;
    }

    /// <summary>
    /// Moves this unit from the old leader's followers to the new one's and raises their events. A
    /// null leader on either side is skipped.
    /// </summary>
    protected virtual void OnChangeLeader(UnitAvatar oldLeader, UnitAvatar newLeader)
    {
        if (oldLeader)
        {
            oldLeader.followers.Remove(this);
            oldLeader.OnFollowerRemovedServerside?.Invoke(this);
        }

        if (newLeader)
        {
            newLeader.followers.Add(this);
            newLeader.OnFollowerAddedServerside?.Invoke(this);
        }
    }
    
    public void CreateEmoji(EEmoji emoji)
    {
        // The emoji sits half the unit's x scale to the right, with a tiny negative y offset.
        Vector3 offsetPos = new Vector3(transform.localScale.x * 0.5f, -0.0001f);
        SpriteFx fx;
        switch(emoji)
        {
            case EEmoji.Surprise :
                fx = SpriteFx.Pool.Spawn("Emoji-Surprised", transform.position + offsetPos);
                break;
            case EEmoji.Question :
                fx = SpriteFx.Pool.Spawn("Emoji-Wonder", transform.position + offsetPos);
                break;
            case EEmoji.Talk :
                fx = SpriteFx.Pool.Spawn("Emoji-Talk", transform.position + offsetPos);
                break;
            case EEmoji.ComicSweat:
            // ComicSweat and any value not listed above both use the sweat emoji.
            default :
                fx = SpriteFx.Pool.Spawn("Emoji-Sweat", transform.position + offsetPos);
                break;
        }
        // The spawn result is checked before use. The emoji is raised 0.5 and parented so it
        // follows the unit.
        if(fx)
        {
            fx.SetBodyYPos(0.5f);
            fx.SetParent(transform);
        }
    }
    
    /// <summary>
    /// Each avatar keeps one bubble at a time: any current bubble is despawned before a new one is
    /// made.
    /// </summary>
    public virtual UI_SpeechBubble CreateSpeechBubble(string context, string name = "", bool showName = false, float time = 2.5f, bool hasPoint = true)
    {
        if (currentSaying)
        {
            currentSaying.Despawn();
        }

        currentSaying = CreateSpeechBubble(speechBubbleType, transform, TopdownActor, name, context, showName, time, hasPoint);
        
        return currentSaying;
    }
    
    public void SkipCurrentSpeechBubble()
    {
        if (!currentSaying)
        {
            return;
        }

        // Skip is two-stage: a first call finishes the text, and a call once it has reached the
        // end removes the bubble.
        if (currentSaying.IsEOS)
        {
            DestroyCurrentSpeechBubble();
        }
        else
        {
            currentSaying.Skip();
        }
    }

    public void DestroyCurrentSpeechBubble()
    {
        if (currentSaying)
        {
            // Despawn runs only if the bubble is still spawned, but the reference is cleared
            // either way.
            if (currentSaying.IsSpawned)
            {
                currentSaying.Despawn();
            }

            currentSaying = null;
        }
    }
    
    public bool IsSpeechBubbleSpawned()
    {
        return currentSaying && currentSaying.IsSpawned;
    }
    
    /// <summary>
    /// The bubble type picks which pooled bubble class to spawn. When showName is false the name is
    /// replaced with an empty string, and the transform becomes the speaker.
    /// </summary>
    public static UI_SpeechBubble CreateSpeechBubble(ESpeechBubbleType type, Transform transform, float height, string name, string context, bool showName = true, float time = 2.5f, bool hasPoint = true)
    {
        UI_SpeechBubble speechBubble = null;
        switch (type)
        {
            case ESpeechBubbleType.Normal:
                speechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(transform.position);
                break;
            case ESpeechBubbleType.Tree:
                speechBubble = UIManager.Pool.Spawn<UI_SpeechBubble_Tree>(transform.position);
                break;
            case ESpeechBubbleType.Askard:
                speechBubble = UIManager.Pool.Spawn<UI_SpeechBubble_Askard>(transform.position);
                break;
        }
        
        speechBubble.Initialize(height, showName ? name : "", context, time, hasPoint);
        speechBubble.speaker = transform;

        return speechBubble;
    }
    
    public static UI_SpeechBubble CreateSpeechBubble(ESpeechBubbleType type, Transform transform, TopdownActorRenderingMetadata topdownActor, string name, string context, bool showName = true, float time = 2.5f
        , bool hasPoint = true)
    {
        // Height is the actor's YPos plus its sprite height. For example, YPos 0.2 and size.y 1.0
        // give 1.2.
        var speechBubble = CreateSpeechBubble(type, transform, topdownActor.YPos + topdownActor.size.y, name, context, showName, time, hasPoint);
        
        speechBubble.SetTopdownActor(topdownActor);

        return speechBubble;
    }

    /// <summary>
    /// Host calls go straight to the server logic; clients go through CmdStartBattle.
    /// </summary>
    public void StartBattle()
    {
        if (isServer)
        {
            LocalStartBattle();
            return;
        }
        
        CmdStartBattle();
    }

    [Command]
    void CmdStartBattle()
    {
        LocalStartBattle();
    }

    [Server]
    void LocalStartBattle()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::LocalStartBattle()' called when server was not active");
            return;
        }
        
        // The count is checked before it is raised, so OnStartBattle fires only on the change from
        // 0 to 1.
        if (isInBattle == 0)
        {
            OnStartBattle?.Invoke();
        }
        
        NetworkisInBattle = (sbyte) (isInBattle + 1);
    }

    public void StopBattle()
    {
        if (isServer)
        {
            LocalStopBattle();
            return;
        }
        
        CmdStopBattle();
    }

    [Command]
    void CmdStopBattle()
    {
        LocalStopBattle();
    }
    
    [Server]
    void LocalStopBattle()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::LocalStopBattle()' called when server was not active");
            return;
        }
        
        // The count is lowered first. Example: after two Starts it is 2; the first Stop gives 1
        // with no event, and the second gives 0 and fires OnStopBattle.
        NetworkisInBattle = (sbyte) (isInBattle - 1);
        if (isInBattle == 0)
        {
            OnStopBattle?.Invoke();
        }
    }

    public void ClearGame()
    {
        // Counted and raised only on the instance where it is called, with no network call.
        ClearCount++;
        OnGameCleared?.Invoke();
    }

    void OnBeginFalling()
    {
        if (isServer)
        {
            // The host calls StartHitFeedback with three arguments; a client sends the command
            // with only the first two.
            StartHitFeedback(10, 0f, 999f);
        }
        else
        {
            CmdStartHitFeedback(10, 0f);
        }
    }

    [Server]
    public void CreateEffectHUD(string entityID, string effectName)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::CreateEffectHUD(System.String,System.String)' called when server was not active");
            return;
        }
        // A unit with no client connection gets no HUD message.
        if (connectionToClient == null)
        {
            return;
        }
        
        // isOwned on the server means the host owns this unit, so the event is raised locally
        // instead of sending an RPC.
        if (isOwned)
        {
            OnEffectHUDCreated?.Invoke(entityID, effectName);
            return;
        }
        
        TargetCreateEffectHUD(connectionToClient, entityID, effectName);
    }
    
    /// <summary>
    /// Channel 0 is Mirror's reliable channel: HUD creation, flash and destruction use it, while
    /// value and fill updates use channel 1, the unreliable one.
    /// </summary>
    [TargetRpc(channel = 0)]
    void TargetCreateEffectHUD(NetworkConnectionToClient conn, string entityID, string effectName)
    {
        OnEffectHUDCreated?.Invoke(entityID, effectName);
    }

    /// <summary>
    /// Follows the same route as CreateEffectHUD: nothing without a connection, a local event for
    /// the host, otherwise a TargetRpc.
    /// </summary>
    [Server]
    public void SetEffectHUDValue(string effectName, string value)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::SetEffectHUDValue(System.String,System.String)' called when server was not active");
            return;
        }
        if (connectionToClient == null)
        {
            return;
        }
        
        if (isOwned)
        {
            OnEffectHUDSetValue?.Invoke(effectName, value);
            return;
        }
        
        TargetSetEffectHUDValue(connectionToClient, effectName, value);
    }
    
    [TargetRpc(channel = 1)]
    void TargetSetEffectHUDValue(NetworkConnectionToClient conn, string effectName, string value)
    {
        OnEffectHUDSetValue?.Invoke(effectName, value);
    }

    /// <summary>
    /// Same route as the other effect HUD calls, but frequent fill updates go over the unreliable
    /// channel.
    /// </summary>
    [Server]
    public void SetEffectHUDFillAmount(string effectName, float fillAmount)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::SetEffectHUDFillAmount(System.String,System.Single)' called when server was not active");
            return;
        }
        if (connectionToClient == null)
        {
            return;
        }
        
        if (isOwned)
        {
            OnEffectHUDSetFillAmount?.Invoke(effectName, fillAmount);
            return;
        }
        
        TargetSetEffectHUDFillAmount(connectionToClient, effectName, fillAmount);
    }
    
    [TargetRpc(channel = 1)]
    void TargetSetEffectHUDFillAmount(NetworkConnectionToClient conn, string effectName, float fillAmount)
    {
        OnEffectHUDSetFillAmount?.Invoke(effectName, fillAmount);
    }
    

    /// <summary>
    /// Same route as CreateEffectHUD, sent on the reliable channel.
    /// </summary>
    [Server]
    public void SetEffectHUDFlash(string effectName)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::SetEffectHUDFlash(System.String)' called when server was not active");
            return;
        }
        if (connectionToClient == null)
        {
            return;
        }
        
        if (isOwned)
        {
            OnEffectHUDFlash?.Invoke(effectName);
            return;
        }
        
        TargetSetEffectHUDFlash(connectionToClient, effectName);
    }
    
    [TargetRpc(channel = 0)]
    void TargetSetEffectHUDFlash(NetworkConnectionToClient conn, string effectName)
    {
        OnEffectHUDFlash?.Invoke(effectName);
    }

    /// <summary>
    /// Same route as CreateEffectHUD, sent on the reliable channel.
    /// </summary>
    [Server]
    public void DestroyEffectHUD(string effectName)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::DestroyEffectHUD(System.String)' called when server was not active");
            return;
        }
        if (connectionToClient == null)
        {
            return;
        }
        
        if (isOwned)
        {
            OnEffectHUDDestroyed?.Invoke(effectName);
            return;
        }
        
        TargetDestroyEffectHUD(connectionToClient, effectName);
    }
    
    [TargetRpc(channel = 0)]
    void TargetDestroyEffectHUD(NetworkConnectionToClient conn, string effectName)
    {
        OnEffectHUDDestroyed?.Invoke(effectName);
    }

    [Command]
    public void CmdSetDungeonEnvironment(string id, int value)
    {
        // Any client that owns this unit can add to a dungeon environment entry through this
        // command.
        DungeonManager.Instance.AddEnvironment(id, value);
    }

    public int GetDungeonEnvironment(string id)
    {
        // An id that was never set reads as 0.
        return DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault(id, 0);
    }

    public void ActivateGuard(float angle = 190f, bool enablePerfectGuard = true, float latency = 0f)
    {
        if (!isAvailableGuard)
        {
            return;
        }
        
        // The custom aim offset is cleared before the dead, MP and already-enabled checks, so it
        // resets even when the guard doesn't start.
        InactivateGuardCustomAim();
        
        if (IsDead)
        {
            return;
        }
        // Guarding needs either an INFINITYMP stat above zero or some MP left.
        if (GetCustomStatUnsafe("INFINITYMP") <= 0 && mp <= 0)
        {
            return;
        }
        
        // A guard that is already up keeps its angle and settings; they are not overwritten.
        if (isGuardEnabled)
        {
            return;
        }

        // The bonus is a percentage of the base angle. For example, 190 with a bonus of 20 gives
        // 190 + 190 × 20 / 100 = 228.
        NetworkguardAngle = angle + angle  * GetCustomStat(ECustomStat.GuardAngleBonus) / 100f;
        isPerfectGuardAvailable = enablePerfectGuard;
        perfectGuardLatencyBonus = latency;
        NetworkisGuardEnabled = true;
        // guardStartTimer restarts at 0 every time a guard begins.
        guardStartTimer = 0f;
    }

    public void InactivateGuard()
    {
        if (!isGuardEnabled)
        {
            return;
        }
        NetworkisGuardEnabled = false;
    }

    /// <summary>
    /// Sync hook: a new range UI is spawned when guarding turns on, and despawned and cleared when
    /// it turns off.
    /// </summary>
    void HookGuardEnabledValue(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            guardAngleUI = UIManager.Pool.Spawn<UI_ShieldDefenseRange>(transform.position);
            guardAngleUI.Initialize(this);
        }
        else
        {
            if (guardAngleUI)
            {
                guardAngleUI.Despawn();
                guardAngleUI = null;
            }
        }
    }

    public void SetGuardAngleUICustomSprite(Sprite sprite)
    {
        // Has no effect while no guard UI exists, so call this after the guard is active.
        if (guardAngleUI)
        {
            guardAngleUI.SetCustomSprite(sprite);
        }
    }

    public void ActivateGuardCustomAim(float angle)
    {
        // An offset of 0 means no custom aim; InactivateGuardCustomAim sets exactly that.
        NetworkguardAngleOffset = angle;
    }
    public void InactivateGuardCustomAim()
    {
        NetworkguardAngleOffset = 0f;
    }

    public void AddSubShield(UnitSubShield subShield)
    {
        if (subShield == null)
        {
            return;
        }

        // Null or duplicate shields are ignored, so each shield appears in the list once.
        if (subShieldList.Contains(subShield))
        {
            return;
        }
        
        subShieldList.Add(subShield);

        // Every shield is repositioned on each add. Shield i sits at angle BaseAimRotationSpeed /
        // count × i plus subShieldTurnAngle, at 1.5 times the actor's width. If
        // BaseAimRotationSpeed were 360, three shields would sit at 0, 120 and 240.
        for (int i = 0; i < subShieldList.Count; i++)
        {
            var angle = BaseAimRotationSpeed / subShieldList.Count * i;
            var forward = transform.position + BratavexUtility.GetVector3FromAngle(angle + subShieldTurnAngle) * (TopdownActor.size.x * 1.5f);
            
            subShieldList[i].transform.position = forward;
        }
        
        OnAddSubShield?.Invoke(subShield);
    }

    public void RemoveSubShield(UnitSubShield subShield)
    {
        if (subShield == null)
        {
            return;
        }

        if (!subShieldList.Contains(subShield))
        {
            return;
        }
        
        // Removal doesn't reposition the remaining shields; they move again on the next add.
        subShieldList.Remove(subShield);

        OnRemoveSubShield?.Invoke(subShield);
    }

    public void ReceivePotionDrinkEvent(PotionEffect potion)
    {
        // Host calls raise the event directly; clients go through CmdReceivePotionDrinkEvent so
        // the server raises it.
        if (isServer)
        {
            LocalReceivePotionDrinkEvent(potion);
        }
        else
        {
            CmdReceivePotionDrinkEvent(potion);
        }
    }
    
    [Server]
    void LocalReceivePotionDrinkEvent(PotionEffect potion)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void UnitAvatar::LocalReceivePotionDrinkEvent(PotionEffect)' called when server was not active");
            return;
        }
        OnDrinkPotion?.Invoke(potion);
    }
    
    [Command]
    void CmdReceivePotionDrinkEvent(PotionEffect potion)
    {
        LocalReceivePotionDrinkEvent(potion);
    }

    public void SetCustomMoveFx(GameObject fxPrefab)
    {
        customMoveFxPrefab = fxPrefab;
    }

    GameObject GetMoveFxPrefab()
    {
        // Without a base move prefab this returns null, even if a custom prefab was set. Otherwise
        // the custom prefab wins.
        if (!moveFxPrefab)
        {
            return null;
        }
        
        if (customMoveFxPrefab)
        {
            return customMoveFxPrefab;
        }
        
        return moveFxPrefab;
    }
    
    public void SetCustomRunFx(GameObject[] fxPrefabs)
    {
        customRunningFxByDirection = fxPrefabs;
    }
    
    GameObject[] GetRunningFxPrefab()
    {
        // Any non-null custom array replaces the default, even an empty one.
        if (customRunningFxByDirection != null)
        {
            return customRunningFxByDirection;
        }
        
        return runningFxByDirection;
    }
    
    void HookMaxSuperArmorValue(float oldValue, float newValue)
    {
        // The super-armor effect exists while the synced max value is above zero.
        if (newValue > 0)
        {
            CreateSuperArmorFx();
        }
        else
        {
            DestroySuperArmorFx();
        }
    }
    
    void HookParryInvincibleValue(sbyte oldValue, sbyte newValue)
    {
        // The parry effect stays while either the parry or the counter count is above zero. This
        // hook runs only when the parry value changes.
        if (newValue > 0 || isCounterInvincibleApplied > 0)
        {
            CreateParryFx();
        }
        else
        {
            DestroyParryFx();
        }
    }
}
