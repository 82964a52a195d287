/*
 * Runs the trading window between a buyer unit and a shop unit. Open binds both units' money
 * events and the shop's item-update event and maps the flat icon list onto the shop grid; Close
 * undoes those bindings. Clicks, drag-and-drop and picker state route to the buy and sell methods.
 * These check trade type, price, inventory room and unique-item rules, then ask for confirmation;
 * only the Yes callback performs the trade. A replenishment strip shows the shop AI's extra stock,
 * which can be rerolled for sapphires. Update animates the background and closes the panel once
 * either unit enters battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Open must be called with all units and inventories before Update runs, because Update and every
/// handler read BuyerCharacter, ShopCharacter, Buyer and Shop without null checks.
/// </summary>
public class UI_ShopPanel : UIBase
{

    /// <summary>
    /// Format string for the two gold labels; Open fills its NAME keyword once with the buyer's
    /// name and once with the shop's name.
    /// </summary>
    public LocalizedString goldNameText = new LocalizedString("Shop_GoldName");
    /// <summary>
    /// Buy confirmation text, filled with the ITEMNAME, GOLD and QUANTITY keywords by BuyFromShop
    /// and BuyReplenishmentItem.
    /// </summary>
    public LocalizedString buyText      = new LocalizedString(("Shop_You'llPay"));
    /// <summary>
    /// Sell confirmation text, filled with the same three keywords by SellToShop and
    /// SellToShopDraggable.
    /// </summary>
    public LocalizedString sellText     = new LocalizedString(("Shop_You'llGet"));
    public LocalizedString tradeText    = new LocalizedString(("Shop_Trade"));

    /// <summary>
    /// System messages shown when a check fails. The three OnShop variants report the shop side
    /// running short, and the ITEMNAME-bearing ones are passed through Loc.Convert first.
    /// </summary>
    public LocalizedString sellNotAllowedText               = new LocalizedString("SystemMessage_Shop_SellNotAllowed");
    public LocalizedString buyNotAllowedText                = new LocalizedString("SystemMessage_Shop_BuyNotAllowed");
    public LocalizedString notEnoughMoneyText               = new LocalizedString("SystemMessage_NotEnoughMoney");
    public LocalizedString hasSameUniqueText                = new LocalizedString("SystemMessage_UniqueEffectOverlapped");
    public LocalizedString hasConnectedUniqueItemText       = new LocalizedString("SystemMessage_HasConnectedUniqueItem");
    public LocalizedString inventoryFullText                = new LocalizedString("SystemMessage_InventoryIsFull");
    public LocalizedString limitQuantityText                = new LocalizedString("SystemMessage_ItemLimitQuantity");
    public LocalizedString notEnoughMoneyOnShopText         = new LocalizedString("SystemMessage_NotEnoughMoneyOnShop");
    public LocalizedString inventoryFullOnShopText          = new LocalizedString("SystemMessage_InventoryIsFullOnShop");
    public LocalizedString limitQuantityOnShopText          = new LocalizedString("SystemMessage_ItemLimitQuantityOnShop");
    public LocalizedString uniquePairLevelOverText          = new LocalizedString("SystemMessage_UniquePairLevelOver");
    public LocalizedString cannotSellStartingItemText       = new LocalizedString("SystemMessage_CannotSellStartingItem");
    public LocalizedString notEnoughSapphireText            = new LocalizedString("SystemMessage_NotEnoughSapphire");
    public LocalizedString allReplenishmentPurchasedText    = new LocalizedString("SystemMessage_AllReplenishmentPurchased");

    /// <summary>
    /// Set by Open and cleared by Close. Buyer and Shop are the inventories that goods move
    /// between, while the two characters hold the money and negotiation stats used for every price.
    /// </summary>
    public UnitAvatar BuyerCharacter { get; private set; }
    public UnitAvatar ShopCharacter { get; private set; }
    public GridInventory Buyer { get; private set; }
    public GridInventory Shop { get; private set; }

    public ETradeType TradeType { get; private set; }

    

    public RectTransform shopInventoryZone;
    
    /// <summary>
    /// Flat pool of shop slot icons and their price labels, index-aligned: entry i of both lists
    /// maps to grid cell Shop.IdxToPos(i). The price list needs at least as many entries as the
    /// icons that fall inside the grid.
    /// </summary>
    public List<UI_NewInventoryIcon> shopInventoryIconList = new List<UI_NewInventoryIcon>();
    public List<TextMeshProUGUI> shopPriceTextList = new List<TextMeshProUGUI>();

    /// <summary>
    /// Grid-indexed views of the two lists above, sized Width × Height in Open, so
    /// HandleShopItemChanged can find a cell's icon and price label from an ItemPosition directly.
    /// </summary>
    private UI_NewInventoryIcon[,] shopInventoryIcons;
    private TextMeshProUGUI[,] shopPriceTexts;
    public TextMeshProUGUI titleNameText;
    public TextMeshProUGUI buyerGoldNameText;
    public TextMeshProUGUI shopGoldNameText;
    public TextMeshProUGUI buyerGoldText;
    public TextMeshProUGUI shopGoldText;

    public Image playerBackgroundChipImage;
    public Image shopBackgroundChipImage;
    /// <summary>
    /// Scroll offset for both background chip images, kept between 0 and 64 by Update.
    /// </summary>
    private float backgroundChipMover = 0.0f;

    public StudioEventEmitter buySoundEvent;
    public StudioEventEmitter sellSoundEvent;

    public UI_SpeechBubble shopSpeechBubble;

    [Header("Negotiation")]
    public RectTransform shopNegotiationBar;
    public RectTransform buyerNegotiationBar;
    public TextMeshProUGUI shopNegotiationRatioText;
    public TextMeshProUGUI buyerNegotiationRatioText;
    public UI_NegotiationTooltipOpener negoTooltipOpener;


    [Header("Replenishment")]
    public RectTransform replenishmentZone;
    public TextMeshProUGUI replenishmentCostText;
    public UI_ReplenishmentIcon replenishmentIconPrefab;
    public List<UI_ReplenishmentIcon> replenishmentIcons = new List<UI_ReplenishmentIcon>();
    public TextMeshProUGUI sapphireText;
    public GameObject replenishmentButton;
    public GameObject currentSapphire;
    public SimpleAnimator2D_UI replenishmentFlash;
    public StudioEventEmitter notEnoughSapphireSoundEvent;
    public StudioEventEmitter rerollSoundEvent;

    [Header("Replenishment Tutorial")]
    public LocalizedString replenishmentTutorialTitle = new LocalizedString("TutorialMessageBoxTitle_Replenishment");
    /// <summary>
    /// Pages shown together in the one-time replenishment tutorial box; empty by default.
    /// </summary>
    public RectTransform[] replenishmentTutorialImagePrefab = new RectTransform[0];
    public RectTransform[] replenishmentTutorialTextPrefab = new RectTransform[0];

    /// <summary>
    /// Derived from TradeType in Open; each buy path checks canBuy and each sell path checks
    /// canSell before anything else.
    /// </summary>
    private bool canBuy = false;
    private bool canSell = false;

    /// <summary>
    /// Per-frame work: closes the panel as soon as either party is in battle, scrolls the chip
    /// backgrounds, and mirrors the observer's sapphire count while that display is visible.
    /// </summary>
    void Update()
    {
        if (BuyerCharacter.IsInBattle || ShopCharacter.IsInBattle)
        {
            Close();
            return;
        }
        // Moves 32 units per second and wraps by 64, so one full cycle takes 2 seconds. For
        // example, 63 plus a 0.1 s frame gives 66.2, which wraps to 2.2.
        backgroundChipMover += Time.deltaTime * 32;
        if (backgroundChipMover > 64)
        {
            backgroundChipMover -= 64;
        }

        // The two chips move diagonally in step, offset by ±16 in opposite directions, so they
        // scroll together but never line up.
        playerBackgroundChipImage.rectTransform.anchoredPosition = new Vector2(backgroundChipMover - 16, -backgroundChipMover - 16);
        shopBackgroundChipImage.rectTransform.anchoredPosition = new Vector2(backgroundChipMover + 16, -backgroundChipMover + 16);


        if (currentSapphire.activeSelf)
        {
            // Only the local player viewing their own trade sees a live count. Both components
            // must be present, although only the data storage is read.
            if (GameCamera.Instance.Observer == BuyerCharacter)
            {
                if (GameCamera.Instance.Observer.TryGetComponent(out PlayerLocalDataStorage playerDataStorage) && GameCamera.Instance.Observer.TryGetComponent(out PlayerSpawner playerSpawner))
                {
                    int sapphire = playerDataStorage.GetSapphire();
                    sapphireText.text = sapphire.ToString();
                }
            }
        }
    }

    public override void OnOpened()
    {
        base.OnOpened();

        // Dropping onto the character status panel counts as a buy into the dropped slot; OnClosed
        // removes the same handler, so every open is matched by exactly one subscription.
        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().OnDrop += BuyItemByDragAndDrop;
    }

    public override void OnClosed()
    {
        base.OnClosed();

        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().OnDrop -= BuyItemByDragAndDrop;
    }

    /// <summary>
    /// Sets up the panel for one trade session. Money labels are filled right after subscribing, so
    /// they show current values without waiting for a change event. Icon events are subscribed
    /// here, so Close must run before the next Open or handlers would fire twice.
    /// </summary>
    public void Open(string buyerName, UnitAvatar buyerCharacter, GridInventory buyer, string shopName, UnitAvatar shopCharacter, GridInventory shop, ETradeType tradeType)
    {
        Open();

        TradeType = tradeType;

        // BuyAndSell enables both flags, BuyOnly only canBuy, SellOnly only canSell; any other
        // trade type leaves both false, and every trade attempt then shows a not-allowed message.
        canBuy = tradeType == ETradeType.BuyAndSell || tradeType == ETradeType.BuyOnly;
        canSell = tradeType == ETradeType.BuyAndSell || tradeType == ETradeType.SellOnly;

        titleNameText.text = shopName;
        buyerGoldNameText.text = Loc.Convert(goldNameText.ToString(), "NAME", buyerName);
        shopGoldNameText.text = Loc.Convert(goldNameText.ToString(), "NAME", shopName);

        playerBackgroundChipImage.sprite = buyerCharacter.TradeChipSprite;
        shopBackgroundChipImage.sprite = shopCharacter.TradeChipSprite;
        // Relies on Unity's object-to-bool conversion: an image without a sprite is hidden instead
        // of drawn blank.
        playerBackgroundChipImage.enabled = playerBackgroundChipImage.sprite;
        shopBackgroundChipImage.enabled = shopBackgroundChipImage.sprite;

        BuyerCharacter = buyerCharacter;
        BuyerCharacter.OnMoneyChanged += HandleBuyerMoneyChanged;
        HandleBuyerMoneyChanged(BuyerCharacter.Money);

        ShopCharacter = shopCharacter;
        ShopCharacter.OnMoneyChanged += HandleShopMoneyChanged;
        HandleShopMoneyChanged(ShopCharacter.Money);

        Buyer = buyer;

        Shop = shop;
        Shop.OnItemUpdatedForClient += HandleShopItemChanged;

        shopInventoryIcons = new UI_NewInventoryIcon[Shop.Width, Shop.Height];
        shopPriceTexts = new TextMeshProUGUI[Shop.Width, Shop.Height];
        // Walks the whole icon pool. Icons whose position lies outside the shop grid are hidden
        // and left unsubscribed; the rest are bound to their cell and shown only while that cell
        // holds an item.
        for (int i = 0; i < shopInventoryIconList.Count; i++)
        {
            ItemPosition pos = Shop.IdxToPos(i);
            if (pos.x > Shop.Width || pos.y >= Shop.Height)
            {
                shopInventoryIconList[i].gameObject.SetActive(false);
                continue;
            }

            shopInventoryIconList[i].gameObject.SetActive(true);
            // Shop slots hide level information: the level display is switched off and the level,
            // multiplied level and max level are all zeroed.
            shopInventoryIconList[i].showLevel = false;
            shopInventoryIconList[i].SetItemReference(Shop, pos.x, pos.y);
            shopInventoryIconList[i].OnClick += HandleClickShopItem;
            shopInventoryIconList[i].OnSelected += OpenItemTooltipForBuy;
            shopInventoryIconList[i].OnDroppedSomething += SellItemByDragAndDrop;
            shopInventoryIconList[i].SetLevel(0);
            shopInventoryIconList[i].SetMultiplyLevel(0);
            shopInventoryIconList[i].SetMaxLevel(0);
            
            NewItemOwnInstance item = Shop.FindItem(pos);
            shopInventoryIconList[i].gameObject.SetActive(item != null);
            
            shopInventoryIcons[pos.x, pos.y] = shopInventoryIconList[i];
            shopPriceTexts[pos.x, pos.y] = shopPriceTextList[i];

            // The label shows the buy price after negotiation between shop and buyer; an empty
            // cell gets a blank label.
            if (item != null)
                shopPriceTexts[pos.x, pos.y].text = ItemDatabase.GetItemBuyPrice(item.Entity, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation)).ToString();
            else
                shopPriceTexts[pos.x, pos.y].text = "";
        }

        negoTooltipOpener.Initialize(shopCharacter, buyerCharacter);

        // Passing false makes the first shop icon the controller's default selection and also
        // draws the negotiation bar for this pair of units.
        TurnOnBuyMode(false);

        UpdateReplenishmentIcon();
        // The reroll button appears only when the buyer's REPLENISHMENT stat is positive and the
        // shop can sell to the buyer; the sapphire display follows the button.
        replenishmentButton.SetActive(BuyerCharacter.GetCustomStatUnsafe("REPLENISHMENT") > 0 && tradeType != ETradeType.SellOnly);
        currentSapphire.SetActive(replenishmentButton.gameObject.activeSelf);

        if (replenishmentButton.activeSelf)
        {
            StartCoroutine(ShowReplenishmentTutorial());
        }
    }

    /// <summary>
    /// Waits half a second of scaled time, then shows the replenishment tutorial once. The save
    /// flag defaults to true, is cleared on first display and is saved at once, so later shop
    /// visits skip it.
    /// </summary>
    IEnumerator ShowReplenishmentTutorial()
    {
        yield return new WaitForSeconds(0.5f);

        if (SaveManager.Current.GetBool("ReplenishmentTutorial_InShop", true))
        {
            UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(replenishmentTutorialTitle.ToString(), replenishmentTutorialImagePrefab, replenishmentTutorialTextPrefab);
            SaveManager.Current.SetBool("ReplenishmentTutorial_InShop", false);
            SaveManager.Save(true);
        }
    }

    /// <summary>
    /// Unsubscribes in the reverse of Open's order and clears all references before the base close.
    /// Icons outside the grid were never subscribed, and removing an absent handler does nothing.
    /// </summary>
    public override void Close()
    {
        BuyerCharacter.OnMoneyChanged -= HandleBuyerMoneyChanged;
        BuyerCharacter = null;

        ShopCharacter.OnMoneyChanged -= HandleShopMoneyChanged;
        ShopCharacter = null;

        Buyer = null;

        Shop.OnItemUpdatedForClient -= HandleShopItemChanged;
        Shop = null;
        for (int i = 0; i < shopInventoryIconList.Count; i++)
        {
            shopInventoryIconList[i].OnClick -= HandleClickShopItem;
            shopInventoryIconList[i].OnSelected -= OpenItemTooltipForBuy;
            shopInventoryIconList[i].OnDroppedSomething -= SellItemByDragAndDrop;
        }

        base.Close();
    }

    /// <summary>
    /// Handles a drop onto a status-panel icon. A picked-up item must come from the shop inventory
    /// to be bought into the target slot. A picked-up replenishment entry is bought into that slot
    /// instead. The pick is cleared right after the dialog opens, whether or not the player
    /// confirms.
    /// </summary>
    private void BuyItemByDragAndDrop(UI_NewInventoryIcon icon, PointerEventData data)
    {
        UI_NewItemPicker current = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (current.CurrentPickedUp)
        {
            NewItemOwnInstance item = Shop.FindItem(current.CurrentPickedUp.X, current.CurrentPickedUp.Y);
            // Items picked up from any other inventory, or from an empty shop cell, are ignored
            // and stay picked up.
            if (item == null || current.CurrentPickedUp.Inventory != Shop)
            {
                return;
            }
            BuyFromShop(current.CurrentPickedUp.X, current.CurrentPickedUp.Y, icon.X, icon.Y);

            current.PickItemIcon(null, true);
        }
        else if(current.CurrentReplenishment)
        {
            BuyReplenishmentItem(current.CurrentReplenishment.Shop, current.CurrentReplenishment.ReplenishmentIdx, icon.X, icon.Y);
            current.PickReplenishment(null);
        }
    }

    /// <summary>
    /// Click on a shop slot, using the controller picker. A held buyer item or draggable is sold
    /// and the hold is cleared; a hold from elsewhere is just dropped. With nothing held, a right
    /// click on keyboard and mouse buys at once with target slot (-1, -1); any other click picks up
    /// the shop icon.
    /// </summary>
    private void HandleClickShopItem(PointerEventData.InputButton button, UI_NewInventoryIcon icon)
    {
        UI_NewItemPicker_Controller current = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        if (current.CurrentPickedUp)
        {
            if (current.CurrentPickedUp.Inventory == Buyer)
            {
                SellToShop(current.CurrentPickedUp.X, current.CurrentPickedUp.Y);
                current.PickItemIcon(null, true);
            }
            else
            {
                current.PickItemIcon(null, true);
            }
        }
        else if(current.CurrentDraggable)
        {
            if (current.CurrentDraggable.Inventory == Buyer)
            {
                SellToShopDraggable(current.CurrentDraggable.InstanceID, current.CurrentDraggable.EntityID, current.CurrentDraggable.Quantity);
                current.PickDraggable(null, true);
            }
            else
            {
                current.PickDraggable(null, true);
            }
        }
        else
        {
            if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse && button == PointerEventData.InputButton.Right)
            {
                BuyFromShop(icon.X, icon.Y, -1, -1);
            }
            else
            {
                current.PickItemIcon(icon, true);
            }
        }
    }

    /// <summary>
    /// Drop onto a shop slot, using the drag-and-drop picker. A held buyer item or draggable is
    /// sold to the shop and anything else is simply released; a held replenishment entry is left
    /// untouched.
    /// </summary>
    private void SellItemByDragAndDrop(UI_NewInventoryIcon icon, PointerEventData ev)
    {
        UI_NewItemPicker current = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (current.CurrentPickedUp)
        {
            if (current.CurrentPickedUp.Inventory == Buyer)
            {
                SellToShop(current.CurrentPickedUp.X, current.CurrentPickedUp.Y);
                current.PickItemIcon(null, true);
            }
            else
            {
                current.PickItemIcon(null, true);
            }
        }
        else if (current.CurrentDraggable)
        {
            if (current.CurrentDraggable.Inventory == Buyer)
            {
                SellToShopDraggable(current.CurrentDraggable.InstanceID, current.CurrentDraggable.EntityID, current.CurrentDraggable.Quantity);
                current.PickDraggable(null, true);
            }
            else
            {
                current.PickDraggable(null, true);
            }
        }
    }

    /// <summary>
    /// Checks run in this order: trade permission, item present, money, items tied to this one by a
    /// unique link, same-unique rules, inventory full, quantity limit, then the target row. Each
    /// failure shows its own message, except an empty cell or a rejected row, which return
    /// silently.
    /// </summary>
    public void BuyFromShop(sbyte shopX, sbyte shopY, sbyte buyerX, sbyte buyerY)
    {
        if (canBuy == false)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(buyNotAllowedText.ToString());
            return;
        }

        NewItemOwnInstance item = Shop.FindItem(shopX, shopY);

        if (item == null)
        {
            return;
        }

        ItemEntity tryItem = item.Entity;

        // The price depends on both negotiation stats; the same call sets the grid price labels,
        // so the dialog and the label agree.
        int price = ItemDatabase.GetItemBuyPrice(tryItem, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));
        if (BuyerCharacter.Money < price)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyText.ToString());
            return;
        }

        // Computed once here and reused by the unique, Full and LimitQuantity checks below.
        var success = Buyer.CanAddItem(tryItem, 1);
        // Skipped for items with no resource prefab or no Charm_Basic on it. Otherwise, owning any
        // linked item blocks the buy and names the linked item, not the one being bought.
        if (tryItem.resourcePrefab && 
            tryItem.resourcePrefab.TryGetComponent(out Charm_Basic charm) && charm &&
            charm.connectedUniqueItems.Count > 0)
        {
            // 스매시메딸 등 고유품 호환 아이템 구매 제한 추가
            foreach (ItemEntity connectedItemEntity in charm.connectedUniqueItems)
            {
                if (Buyer.HasItem(connectedItemEntity, out _, out _, out _))
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(hasConnectedUniqueItemText.ToString(), "ITEMNAME", connectedItemEntity.Name));
                    return;
                }
            }
        }
        
        // 유니크 아이템 쌍 기능이 활성화되어 있지 않다면 고유품이 싹 달라야 한다.
        if (Buyer.uniquePairCount <= 0)
        {
            if (success == ItemAdditionCheckResult.HasSameUnique)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(hasSameUniqueText.ToString(), "ITEMNAME", tryItem.Name));
                return;
            }
        }
        // 유니크 아이템 쌍 기능이 활성화 되어 있다면 고유품의 레벨을 봐야 한다.
        else
        {
            // When the buyer already owns this item as a charm, the buy is refused once the owned
            // copy has reached its max level, or at once if the charm has no positive max level.
            // For example, with maxLevel 3 an Enchant value of "3" blocks and "2" lets the
            // purchase continue. A missing or non-numeric Enchant value also lets it continue.
            if (Buyer.HasItem(tryItem, out sbyte x, out sbyte y, out sbyte key))
            {
                NewItemOwnInstance existItem = Buyer.FindItem(x, y);
                if (existItem != null && existItem.Charm != null)
                {
                    if (existItem.Charm.maxLevel > 0)
                    {
                        if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(existItem.InstanceID, "Enchant"), out var level))
                        {
                            if (level >= existItem.Charm.maxLevel)
                            {
                                UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(uniquePairLevelOverText.ToString(), "ITEMNAME", tryItem.Name), 3.0f);
                                return;
                            }
                        }
                    }
                    else
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(uniquePairLevelOverText.ToString(), "ITEMNAME", tryItem.Name), 3.0f);
                        return;
                    }
                }
            }
        }

        if (success == ItemAdditionCheckResult.Full)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(inventoryFullText.ToString());
            return;
        }
        
        if(success == ItemAdditionCheckResult.LimitQuantity)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(limitQuantityText.ToString(), "ITEMNAME", tryItem.Name));
            return;
        }

        // Target rows of 100 or more accept potions only; any other item stops here with no
        // message. A target of (-1, -1) always passes this check.
        if (buyerY >= 100 && tryItem.type != EItemType.Potion)
        {
            return;
        }


        // The GOLD value is wrapped in yellow color tags followed by the Leaf keyword sprite.
        // QUANTITY shows the whole stack size of the shop entry.
        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("ITEMNAME", tryItem.Name),
            new Loc.KeywordValue("GOLD", $"<color=yellow>{price}</color><sprite=\"Keyword\" name=Leaf>"),
            new Loc.KeywordValue("QUANTITY", item.Quantity.ToString())
        };

        // All checks above run when the dialog opens; the Yes callback performs the purchase
        // through the buyer unit, plays the buy sound if one is set, and redraws the negotiation
        // bar.
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(buyText.ToString(), keywordValues), () =>
        {
            Debug.Log("아이템 구입");
            BuyerCharacter.BuyFromShop(ShopCharacter, Shop, shopX, shopY, buyerX, buyerY);

            if (buySoundEvent)
            {
                buySoundEvent.Play();
            }

            UpdateNegotiationBar(true);
        });
    }

    /// <summary>
    /// Sells a held draggable identified by instance and entity ids. It follows the same order as
    /// SellToShop: permission, starting-item restriction, shop money, then shop inventory room.
    /// </summary>
    public void SellToShopDraggable(int instanceId, int entityId, sbyte quantity)
    {
        if (canSell == false)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(sellNotAllowedText.ToString());
            return;
        }

        // An OwnRestriction stat of 1 marks a starting item that cannot be sold. A missing or
        // non-numeric value does not block the sale.
        if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(instanceId, "OwnRestriction"), out int starting))
        {
            if (starting == 1)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotSellStartingItemText.ToString());
                return;
            }
        }

        ItemEntity tryItem = ItemDatabase.FindItemById(entityId);

        // The total is the per-unit sell price times the held quantity; for example, 12 each × 3 =
        // 36, which the shop's money must cover.
        int price = ItemDatabase.GetItemSellPrice(tryItem, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation)) * quantity;
        if (ShopCharacter.Money < price)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyOnShopText.ToString());
            return;
        }

        // Room in the shop inventory is checked for one unit of the item.
        var success = Shop.CanAddItem(tryItem, 1);
        if (success == ItemAdditionCheckResult.Full)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(inventoryFullOnShopText.ToString());
            return;
        }
        
        if(success == ItemAdditionCheckResult.LimitQuantity)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(limitQuantityOnShopText.ToString());
            return;
        }


        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("ITEMNAME", tryItem.Name),
            new Loc.KeywordValue("GOLD", $"<color=yellow>{price}</color>"),
            new Loc.KeywordValue("QUANTITY", $"1")
        };

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(sellText.ToString(), keywordValues), () =>
        {
            Debug.Log("아이템(임시) 판매");
            // Confirmation sells the draggable by instance id through the buyer unit's
            // CmdSellToShopInTempStorage, not through SellToShop.
            BuyerCharacter.CmdSellToShopInTempStorage(ShopCharacter, Shop, instanceId);

            if (sellSoundEvent)
            {
                sellSoundEvent.Play();
            }

            UpdateNegotiationBar(false);
        });
    }

    /// <summary>
    /// Sells the buyer's item at the given grid cell. An empty cell returns silently; a starting
    /// item, a shop short of money, or a full or limited shop inventory shows a message; otherwise
    /// a confirmation dialog opens.
    /// </summary>
    public void SellToShop(sbyte buyerX, sbyte buyerY)
    {
        if (canSell == false)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(sellNotAllowedText.ToString());
            return;
        }

        NewItemOwnInstance item = Buyer.FindItem(buyerX, buyerY);

        if (item == null)
        {
            return;
        }

        if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(item.InstanceID, "OwnRestriction"), out int starting))
        {
            if (starting == 1)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotSellStartingItemText.ToString());
                return;
            }
        }

        // The sell price uses the same two negotiation stats as buying, through the separate
        // sell-price formula, and is charged for a single item.
        int price = ItemDatabase.GetItemSellPrice(item.Entity, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), 
            BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));

        Debug.Log(price);
        if (ShopCharacter.Money < price)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyOnShopText.ToString());
            return;
        }

        ItemAdditionCheckResult success = Shop.CanAddItem(item.Entity, 1);
        Debug.Log(success);
        if (success == ItemAdditionCheckResult.Full)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(inventoryFullOnShopText.ToString());
            return;
        }
        
        if(success == ItemAdditionCheckResult.LimitQuantity)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(limitQuantityOnShopText.ToString());
            return;
        }

        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("ITEMNAME", item.Entity.Name),
            new Loc.KeywordValue("GOLD", $"<color=yellow>{price}</color>"),
            new Loc.KeywordValue("QUANTITY", $"1")
        };

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(sellText.ToString(), keywordValues), () =>
        {
            Debug.Log("아이템 판매");
            // The sale is sent by grid position, so it acts on whatever occupies (buyerX, buyerY)
            // when the player confirms.
            BuyerCharacter.SellToShop(ShopCharacter, Shop, buyerX, buyerY);

            if (sellSoundEvent)
            {
                sellSoundEvent.Play();
            }

            UpdateNegotiationBar(false);
        });

    }

    /// <summary>
    /// Opens the tooltip that matches the item type and shows the buy price. The entity is passed,
    /// not the shop's instance, and only the charm tooltip turns on the buy guide.
    /// </summary>
    private void OpenItemTooltipForBuy(UI_NewInventoryIcon icon)
    {
        if (icon.Item != null)
        {
            int price = ItemDatabase.GetItemBuyPrice(icon.Item.Entity, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), 
                BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));

            if(icon.Item.Entity.type == EItemType.Charm)
            {
                UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item.Entity);
                UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateBuyGuide();
                UIManager.Instance.GetElement<UI_CharmTooltip>().ShowPrice(price.ToString());
            }
            else if (icon.Item.Entity.type == EItemType.StoneTablet)
            {
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item.Entity);
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ShowPrice(price.ToString());
            }
            else
            {
                UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, (icon.rectTransform.sizeDelta * 0.5f), icon.Item.Entity);
                UIManager.Instance.GetElement<UI_ItemTooltip>().ShowPrice(price.ToString());
            }
        }
    }

    /// <summary>
    /// Sell-side tooltip: passes the owned instance instead of the entity, shows the sell price,
    /// and turns on the buy guide for all three tooltip types.
    /// </summary>
    private void OpenItemTooltipForSell(UI_NewInventoryIcon icon)
    {
        if (icon.Item != null)
        {
            int price = ItemDatabase.GetItemSellPrice(icon.Item.Entity, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), 
                BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));
            
            if(icon.Item.Entity.type == EItemType.Charm)
            {
                UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
                UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateBuyGuide();
                UIManager.Instance.GetElement<UI_CharmTooltip>().ShowPrice(price.ToString());
            }
            else if (icon.Item.Entity.type == EItemType.StoneTablet)
            {
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ActivateBuyGuide();
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ShowPrice(price.ToString());
            } 
            else
            {
                UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
                UIManager.Instance.GetElement<UI_ItemTooltip>().ActivateBuyGuide();
                UIManager.Instance.GetElement<UI_ItemTooltip>().ShowPrice(price.ToString());
            }
        }
    }

    /// <summary>
    /// Raised by the shop inventory for one cell. It reactivates and redraws that cell's icon and
    /// sets its price label, which is blank when the cell emptied.
    /// </summary>
    private void HandleShopItemChanged(NewItemOwnInstance item, ItemPosition key)
    {
        shopInventoryIcons[key.x, key.y].gameObject.SetActive(true);
        shopInventoryIcons[key.x, key.y].UpdateIcon();
        if (item == null)
            shopPriceTexts[key.x, key.y].text = "";
        else
            shopPriceTexts[key.x, key.y].text = ItemDatabase.GetItemBuyPrice(item.Entity, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation)).ToString();
    }

    /// <summary>
    /// Splits a 188-unit bar by who has more negotiation. If the shop's stat is higher, the shop
    /// side gets 141 and the buyer 47; if lower, 47 and 141; if equal, 94 each. The buyMode
    /// argument does not change the result.
    /// </summary>
    private void UpdateNegotiationBar(bool buyMode)
    {
        int b = ShopCharacter.GetCustomStat(ECustomStat.Negotiation) - BuyerCharacter.GetCustomStat(ECustomStat.Negotiation);
        float left = 0.5f;
        if (b > 0)
        {
            left = 0.75f;
        }
        else if (b < 0)
        {
            left = 0.25f;
        }
        shopNegotiationBar.sizeDelta = new Vector2(188 * left, shopNegotiationBar.sizeDelta.y);
        buyerNegotiationBar.sizeDelta = new Vector2(188 - shopNegotiationBar.sizeDelta.x, buyerNegotiationBar.sizeDelta.y);
        // Both ratios are formatted as percentages with one decimal place; for example, 0.125
        // shows as 12.5 % in the current culture.
        shopNegotiationRatioText.text = $"{ItemDatabase.GetNegoRatio(ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation)):P1}";
        buyerNegotiationRatioText.text = $"{ItemDatabase.GetNegoSellRatio(ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation)):P1}";
    }

    private void HandleBuyerMoneyChanged(int money)
    {
        buyerGoldText.text = money.ToString();
    }

    private void HandleShopMoneyChanged(int money)
    {
        shopGoldText.text = money.ToString();
    }

    /// <summary>
    /// Shows the shop grid and redraws the negotiation bar. When not triggered by a mouse click, it
    /// also moves controller selection to the first shop icon, if the pool has any.
    /// </summary>
    public void TurnOnBuyMode(bool mouseClick = false)
    {
        shopInventoryZone.gameObject.SetActive(true);

        if (!mouseClick && shopInventoryIconList.Count > 0)
        {
            defaultSelectable = shopInventoryIconList[0].gameObject;
            DoControlSelection(defaultSelectable);
        }
        
        UpdateNegotiationBar(true);
    }

    /// <summary>
    /// Rerolls the replenishment stock. It does nothing unless the local observer is the buyer,
    /// neither picker holds anything and the shop has a UnitAI_NewBasic. A non-empty stock that is
    /// fully bought is refused with a message; an empty stock can always be rerolled.
    /// </summary>
    public void DoReplenishment()
    {
        if (GameCamera.Instance.Observer != BuyerCharacter)
        {
            return;
        }
        
        if(UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentAny)
        {
            return;
        }
        if(UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentAny)
        {
            return;
        }

        UnitAI_NewBasic shop = ShopCharacter.GetComponent<UnitAI_NewBasic>();

        if (shop == null)
        {
            return;
        }

        if (shop.replenishments.Count > 0)
        {
            bool allPurchased = true;
            foreach (var replenishment in shop.replenishments)
            {
                if (replenishment.purchased == false)
                {
                    allPurchased = false;
                    break;
                }
            }
            if (allPurchased)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(allReplenishmentPurchasedText.ToString(), 3.0f);
                notEnoughSapphireSoundEvent.Play();
                return;
            }
        }

        // The cost doubles with each earlier try and stops rising after the fifth: try count 0
        // costs 2, 1 costs 4, 2 costs 8, 3 costs 16, and 4 or more costs 32.
        // UpdateReplenishmentCost shows the same formula.
        int requiredSapphire = (int)Mathf.Pow(2.0f, (Mathf.Clamp(shop.replenishmentTryCount, 0, 4) + 1));
        // Without both components on the observer, nothing happens and no message is shown.
        if (GameCamera.Instance.Observer.TryGetComponent(out PlayerLocalDataStorage playerLocalDataStorage) &&
            GameCamera.Instance.Observer.TryGetComponent(out PlayerSpawner playerSpawner))
        {
            if (playerLocalDataStorage.GetSapphire() >= requiredSapphire)
            {
                // The spend is recorded by adding the cost to sapphireUseInRun; no other balance
                // is changed here.
                playerLocalDataStorage.sapphireUseInRun += requiredSapphire;

                // The flash is moved to the last sibling so it draws over the rest of the panel,
                // and it restarts its animation from the beginning.
                replenishmentFlash.transform.SetAsLastSibling();
                replenishmentFlash.gameObject.SetActive(true);
                replenishmentFlash.ResetAnimation();

                rerollSoundEvent.Play();
                UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0, 0.765f, 1, 0.12f), 0.1f, EFlashScreenTImeType.UNSCALED);

                // New stock is added on the client side; rebuilding the icons then shows the new
                // entries and the next cost.
                shop.AddReplenishmentItemsClientside(2, 1);

                UpdateReplenishmentIcon();
            }
            else
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughSapphireText.ToString(), 3.0f);
                notEnoughSapphireSoundEvent.Play();
            }
        }
    }

    /// <summary>
    /// Writes the next reroll cost to its label, or leaves the label unchanged when the shop has no
    /// UnitAI_NewBasic.
    /// </summary>
    private void UpdateReplenishmentCost()
    {
        UnitAI_NewBasic shop = ShopCharacter.GetComponent<UnitAI_NewBasic>();

        if (shop == null)
        {
            return;
        }
        var requiredSapphire = (int)Mathf.Pow(2.0f, (Mathf.Clamp(shop.replenishmentTryCount, 0, 4) + 1));
        replenishmentCostText.text = requiredSapphire.ToString();
    }

    /// <summary>
    /// Destroys and recreates one icon per replenishment entry. Handlers are removed before each
    /// destroy so none outlive their icon. The zone is hidden when the shop has no AI component or
    /// no entries, and the cost label is refreshed at the end.
    /// </summary>
    private void UpdateReplenishmentIcon()
    {
        UnitAI_NewBasic shop = ShopCharacter.GetComponent<UnitAI_NewBasic>();

        if (shop == null)
        {
            replenishmentZone.gameObject.SetActive(false);
            return;
        }

        foreach (var icon in replenishmentIcons)
        {
            icon.OnSelected -= OpenItemTooltipForReplenishment;
            icon.OnClickForTrade -= OnReplenishmentIconClickForTrade;
            icon.OnClickForPickup -= OnReplenishmentIconClickForPickup;
            Destroy(icon.gameObject);
        }
        replenishmentIcons.Clear();

        replenishmentZone.gameObject.SetActive(shop.replenishments.Count > 0);
        for (int i = 0; i < shop.replenishments.Count; i++)
        {
            var icon = Instantiate(replenishmentIconPrefab, replenishmentZone);
            // Each icon stores the shop AI and its index into replenishments, which the buy and
            // pickup handlers read back.
            icon.SetItem(shop, i, BuyerCharacter);
            icon.OnSelected += OpenItemTooltipForReplenishment;
            icon.OnClickForTrade += OnReplenishmentIconClickForTrade;
            icon.OnClickForPickup += OnReplenishmentIconClickForPickup;
            replenishmentIcons.Add(icon);
        }

        UpdateReplenishmentCost();
    }
    /// <summary>
    /// Replenishment version of the buy tooltip: the tooltip is picked by the entry's entity type,
    /// the negotiated buy price is shown, and only charms get the buy guide.
    /// </summary>
    private void OpenItemTooltipForReplenishment(UI_ReplenishmentIcon icon)
    {
        ItemEntity entity = icon.Entity;
        if (entity != null)
        {
            int price = ItemDatabase.GetItemBuyPrice(entity, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), 
                BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));

            if (entity.type == EItemType.Charm)
            {
                UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, entity);
                UIManager.Instance.GetElement<UI_CharmTooltip>().ActivateBuyGuide();
                UIManager.Instance.GetElement<UI_CharmTooltip>().ShowPrice(price.ToString());
            }
            else if (entity.type == EItemType.StoneTablet)
            {
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, entity);
                UIManager.Instance.GetElement<UI_StoneTabletTooltip>().ShowPrice(price.ToString());
            }
            else
            {
                UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, entity);
                UIManager.Instance.GetElement<UI_ItemTooltip>().ShowPrice(price.ToString());
            }
        }
    }
    /// <summary>
    /// A trade click buys the entry directly, with no target slot given: (-1, -1).
    /// </summary>
    private void OnReplenishmentIconClickForTrade(UI_ReplenishmentIcon icon)
    {
        BuyReplenishmentItem(icon.Shop, icon.ReplenishmentIdx, -1, -1);
    }
    /// <summary>
    /// Buys the shop's replenishment entry idx. The checks mirror BuyFromShop in the same order,
    /// after validating the index and the entity. An out-of-range index or a missing entity logs an
    /// error; a null or already purchased entry returns silently. QUANTITY is always 1.
    /// </summary>
    public void BuyReplenishmentItem(UnitAI_NewBasic shop, int idx, int buyerX, int buyerY)
    {
        if (canBuy == false)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(buyNotAllowedText.ToString());
            return;
        }

        if (idx < 0 || idx >= shop.replenishments.Count)
        {
            Debug.LogError("BuyReplenishmentItem : idx is out of range");
            return;
        }

        UnitAI_NewBasic.ReplenishmentItem item = shop.replenishments[idx];

        if (item == null || item.purchased)
        {
            return;
        }

        ItemEntity tryItem = ItemDatabase.FindItemById(item.entityID);
        if (tryItem == null)
        {
            Debug.LogError("BuyReplenishmentItem : entity is null");
            return;
        }

        int price = ItemDatabase.GetItemBuyPrice(tryItem, ShopCharacter.GetCustomStat(ECustomStat.Negotiation), BuyerCharacter.GetCustomStat(ECustomStat.Negotiation));
        if (BuyerCharacter.Money < price)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyText.ToString());
            return;
        }

        var success = Buyer.CanAddItem(tryItem, 1);

        if (tryItem.resourcePrefab &&
            tryItem.resourcePrefab.TryGetComponent(out Charm_Basic charm) && charm &&
            charm.connectedUniqueItems.Count > 0)
        {
            // 스매시메딸 등 고유품 호환 아이템 구매 제한 추가
            foreach (ItemEntity connectedItemEntity in charm.connectedUniqueItems)
            {
                if (Buyer.HasItem(connectedItemEntity, out _, out _, out _))
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(hasConnectedUniqueItemText.ToString(), "ITEMNAME", connectedItemEntity.Name));
                    return;
                }
            }
        }

        // 유니크 아이템 쌍 기능이 활성화되어 있지 않다면 고유품이 싹 달라야 한다.
        if (Buyer.uniquePairCount <= 0)
        {
            if (success == ItemAdditionCheckResult.HasSameUnique)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(hasSameUniqueText.ToString(), "ITEMNAME", tryItem.Name));
                return;
            }
        }
        // 유니크 아이템 쌍 기능이 활성화 되어 있다면 고유품의 레벨을 봐야 한다.
        else
        {
            if (Buyer.HasItem(tryItem, out sbyte x, out sbyte y, out sbyte key))
            {
                NewItemOwnInstance existItem = Buyer.FindItem(x, y);
                if (existItem != null && existItem.Charm != null)
                {
                    if (existItem.Charm.maxLevel > 0)
                    {
                        if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(existItem.InstanceID, "Enchant"), out var level))
                        {
                            if (level >= existItem.Charm.maxLevel)
                            {
                                UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(uniquePairLevelOverText.ToString(), "ITEMNAME", tryItem.Name), 3.0f);
                                return;
                            }
                        }
                    }
                    else
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(uniquePairLevelOverText.ToString(), "ITEMNAME", tryItem.Name), 3.0f);
                        return;
                    }
                }
            }
        }

        if (success == ItemAdditionCheckResult.Full)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(inventoryFullText.ToString());
            return;
        }
        
        if(success == ItemAdditionCheckResult.LimitQuantity)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(limitQuantityText.ToString(), "ITEMNAME", tryItem.Name));
            return;
        }

        if (buyerY >= 100 && tryItem.type != EItemType.Potion)
        {
            return;
        }

        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("ITEMNAME", tryItem.Name),
            new Loc.KeywordValue("GOLD", $"<color=yellow>{price}</color><sprite=\"Keyword\" name=Leaf>"),
            new Loc.KeywordValue("QUANTITY", "1")
        };

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(buyText.ToString(), keywordValues), () =>
        {
            Debug.Log("아이템 구입");
            // After confirmation, the icons are rebuilt so the entry's purchased state shows.
            BuyerCharacter.BuyReplenishmentFromShop(shop, idx, buyerX, buyerY);

            if (buySoundEvent)
            {
                buySoundEvent.Play();
            }

            UpdateNegotiationBar(true);
            UpdateReplenishmentIcon();
        });
    }
    /// <summary>
    /// Click handler on a replenishment icon, using the controller picker. A held replenishment
    /// entry is released, and a held buyer item is sold to the shop. Otherwise the clicked entry is
    /// picked up, unless the drag picker already holds a replenishment or the entry is null or
    /// purchased.
    /// </summary>
    private void OnReplenishmentIconClickForPickup(UI_ReplenishmentIcon icon)
    {
        UI_NewItemPicker_Controller current = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        if (current.CurrentReplenishment != null)
        {
            current.PickReplenishment(null);
        }
        else if (current.CurrentPickedUp)
        {
            if (current.CurrentPickedUp.Inventory == Buyer)
            {
                SellToShop(current.CurrentPickedUp.X, current.CurrentPickedUp.Y);
                current.PickItemIcon(null, true);
            }
            else
            {
                current.PickItemIcon(null, true);
            }
        }
        else
        {
            if (UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentReplenishment)
            {
                return;
            }

            UnitAI_NewBasic.ReplenishmentItem item = icon.Shop.replenishments[icon.ReplenishmentIdx];

            if (item == null || item.purchased)
            {
                return;
            }

            current.PickReplenishment(icon);
        }
    }
}
