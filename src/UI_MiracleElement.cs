/*
 * Fills one selectable miracle card and, when it is clicked, checks whether the miracle's granted
 * items fit in the actor's inventory before asking the player to take it. SetMiracle must run
 * before HandleClick, because it stores the selector, actor and metadata that HandleClick reads.
 * It also draws the icon, name, category tags, effect text and item icons from the database entry.
 * HandleClick recounts free charm slots and potion storage against the granted items and then
 * opens a yes/no box. If the items do not fit, an item-full box is shown first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using Febucci.UI;
using FMOD.Studio;

public class UI_MiracleElement : MonoBehaviour
{
    public LocalizedString miracleSelectText = new LocalizedString("UI_Miracle_Select");
    public LocalizedString miracleChangeText = new LocalizedString("UI_Miracle_Change");
    public LocalizedString itemFullText = new LocalizedString("UI_Miracle_ItemFull");
    public Button button;
    public Image icon;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI effectText;
    public TextMeshProUGUI categoryText;

    [Header("Colors")]
    [SerializeField] Color effectTitleColor = new Color32(237, 177, 46, 255);

    [Header("Effect")]
    [SerializeField] LocalizedString effectTextBoxTitleString = new LocalizedString("UI_CharmTooltip_Effect");

    [Header("Item Icons")]
    public RectTransform itemLabel;
    public RectTransform itemIconsZone;
    public UI_ItemIcon[] itemIcons = new UI_ItemIcon[3];

    MiracleController actor;
    MiracleMetadata entity;
    MiracleSelector2 miracleSelector;
    /// <summary>
    /// The panel passes the metadata's own instanceID here, so this item list matches the one
    /// HandleClick later builds from entity.instanceID.
    /// </summary>
    public void SetMiracle(MiracleSelector2 miracleSelector, MiracleController actor, MiracleMetadata entity, int instanceID)
    {
        this.actor = actor;
        this.entity = entity;
        this.miracleSelector = miracleSelector;

        Miracle prefab = MiracleDatabase.FindMiracle(entity.id);
        icon.sprite = prefab.miracleImage;

        titleText.text = prefab.Name;

        StringBuilder sb = new StringBuilder();
        // Tags are joined with single spaces, and each one gets a '#' prefix. An id with no
        // category in the item database is shown raw. For example, "fire" (found, name "Fire")
        // followed by "x" (not found) gives "#Fire #x".
        foreach(string categoryId in prefab.categories)
        {
            if(sb.Length > 0)
            {
                sb.Append(' ');
            }
            ItemCategoryEntity category = ItemDatabase.FindItemCategory(categoryId);
            if (category != null)
            {
                sb.Append(string.Format("#{0}", category.categoryName));
            }
            else
            {
                sb.Append("#" + categoryId);
            }
        }

        // With no categories the text object is hidden, and its text is set to a single space
        // rather than left with the previous card's tags.
        if(sb.Length == 0)
        {
            categoryText.gameObject.SetActive(false);
            categoryText.text = " ";
        }
        else
        {
            categoryText.gameObject.SetActive(true);
            categoryText.text = sb.ToString();
        }

        string effectTextBoxTitle = this.effectTextBoxTitleString.ToString();

        // The text is reset to white with overrideColorTags off, so color tags inside the effect
        // string still apply.
        effectText.color = Color.white;
        effectText.overrideColorTags = false;
        effectText.text = prefab.GetEffectString();

        // Every icon is hidden first, and then icon i is re-enabled for item i. The item array
        // must therefore hold no more entries than itemIcons.
        foreach (UI_ItemIcon itemIcon in itemIcons)
        {
            itemIcon.gameObject.SetActive(false);
        }

        ItemMetadata[] items = prefab.GetItems(false, actor, instanceID);
        bool existItem = false;
        if(items != null)
        {
            for(int i = 0; i < items.Length; i++)
            {
                existItem = true;

                ItemMetadata metaData = items[i];

                itemIcons[i].gameObject.SetActive(true);
                itemIcons[i].SetItem(metaData, null);
            }
        }

        // The label and icon zone show only when at least one item exists. A non-null but empty
        // array counts as no items.
        itemLabel.gameObject.SetActive(existItem);
        itemIconsZone.gameObject.SetActive(existItem);
    }

    /// <summary>
    /// Simulates adding the granted items. It starts from the free charm slot count and the free
    /// potion storage count, decrements them per item, and treats the set as fitting only if
    /// neither count ends below zero.
    /// </summary>
    public void HandleClick()
    {
        int emptyCharm = actor.UnitAvatar.Inventory.GetEmptySlotCount(EItemType.Charm);
        int emptyPotion = actor.UnitAvatar.Inventory.GetEnptyPotionStorageCount();

        Miracle prefab = MiracleDatabase.FindMiracle(entity.id);
        ItemMetadata[] items = prefab.GetItems(false, actor, entity.instanceID);

        if(items != null)
        {
            foreach (ItemMetadata metadata in items)
            {
                ItemEntity item = ItemDatabase.FindItemById(metadata.entityID);
                // Potions use potion storage first and overflow into charm slots. For example, 1
                // free storage slot and 2 potions leave emptyPotion at 0 and lower emptyCharm by
                // 1.
                if (item.type == EItemType.Potion)
                {
                    if (emptyPotion > 0)
                    {
                        emptyPotion--;
                    }
                    else
                    {
                        emptyCharm--;
                    }
                }
                else if (item.type == EItemType.Charm)
                {
                    // A charm costs a slot only when the inventory check fails. The check is
                    // HasItem while uniquePairCount is above zero, and TryGetUniqueEffect
                    // otherwise. Any other item type always costs one charm slot.
                    if (actor.UnitAvatar.Inventory.uniquePairCount > 0)
                    {
                        if (!actor.UnitAvatar.Inventory.HasItem(item, out var x, out var y, out var z))
                        {
                            emptyCharm--;
                        }
                    }
                    else
                    {
                        if (!actor.UnitAvatar.Inventory.TryGetUniqueEffect(item, out var _))
                        {
                            emptyCharm--;
                        }
                    }
                }
                else
                {
                    emptyCharm--;
                }
            }
        }

        // An empty or null item list leaves both counts untouched, so it always passes this test.
        if (emptyCharm >= 0 && emptyPotion >= 0)
        {
            // With no current miracle, the prompt fills MIRACLE with this miracle's name.
            // Otherwise it fills ALREADY with the name of miracles[0], and confirming removes that
            // miracle before adding the new one.
            if (actor.miracles.Count == 0)
            {
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(miracleSelectText.ToString(), "MIRACLE", prefab.aName.ToString()), () =>
                {
                    // Nothing changes until the player confirms. Inside the callback the order is:
                    // add the miracle, close the panel, add the items under entity.instanceID,
                    // then notify the selector.
                    actor.AddMiracle(entity.id);
                    actor.CloseMiraclePanel();
                    if(items != null)
                    {
                        actor.UnitAvatar.Inventory.AddItemsWithGenerateInstanceID(entity.instanceID, items);
                    }

                    miracleSelector.HandleMiracleAcquired(actor);
                });

                return;
            }
            else
            {
                LocalizedString l18nText = actor.miracles[0].aName;
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(miracleChangeText.ToString(), "ALREADY", l18nText.ToString()), () =>
                {
                    actor.RemoveMiracle(0);
                    actor.AddMiracle(entity.id);
                    actor.CloseMiraclePanel();
                    if (items != null)
                    {
                        actor.UnitAvatar.Inventory.AddItemsWithGenerateInstanceID(entity.instanceID, items);
                    }

                    miracleSelector.HandleMiracleAcquired(actor);
                });

                return;
            }
        }

        // The item-full box comes first, and its yes opens the same select-or-change confirmation
        // as above. The miracle and items are added only from that inner callback.
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(itemFullText.ToString(), () =>
        {
            if (actor.miracles.Count == 0)
            {
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(miracleSelectText.ToString(), "MIRACLE", prefab.aName.ToString()), () =>
                {
                    actor.AddMiracle(entity.id);
                    actor.CloseMiraclePanel();

                    if (items != null)
                    {
                        actor.UnitAvatar.Inventory.AddItemsWithGenerateInstanceID(entity.instanceID, items);
                    }

                    miracleSelector.HandleMiracleAcquired(actor);
                });

                return;
            }
            else
            {
                LocalizedString l18nText = actor.miracles[0].aName;
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(miracleChangeText.ToString(), "ALREADY", l18nText.ToString()), () =>
                {
                    actor.RemoveMiracle(0);
                    actor.AddMiracle(entity.id);
                    actor.CloseMiraclePanel();
                    if (items != null)
                    {
                        actor.UnitAvatar.Inventory.AddItemsWithGenerateInstanceID(entity.instanceID, items);
                    }

                    miracleSelector.HandleMiracleAcquired(actor);
                });

                return;
            }
        });
    }
}
