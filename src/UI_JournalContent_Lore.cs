/*
 * RefreshLore rebuilds the list from the viewed lore entries, passing ShowLore to each icon as its
 * callback, then shows the first entry or blanks the detail when there is none. ShowLore swaps the
 * texts and the single image instance, marks unread lore read and flags the parent panel. Clear
 * destroys the icons and the image; it runs on disable and on Cleanup, so each refresh starts from
 * an empty list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Lore tab of the journal: lists the lore the player has seen, in order; choosing an entry shows
/// its title, text and image and marks it read, which makes the journal save when closed.
/// </summary>
public class UI_JournalContent_Lore : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize; while null, default selection and the change flag are skipped.
    /// </summary>
    [HideInInspector] public UI_JournalPanel parentPanel;

    [Header("List")]
    public RectTransform loreListContainer;
    public UI_JournalPanel_LoreIcon loreIconPrefab;

    [Header("Detail")]
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public RectTransform imageContainer;

    private readonly List<UI_JournalPanel_LoreIcon> icons = new List<UI_JournalPanel_LoreIcon>();

    /// <summary>
    /// The one image instance in the detail area, replaced on each ShowLore.
    /// </summary>
    private GameObject shownImage;

    private void OnDisable()
    {
        Clear();
    }

    public void Initialize(PlayerSpawner playerSpawner, UI_JournalPanel parentPanel)
    {
        this.parentPanel = parentPanel;
    }

    public void Cleanup()
    {
        Clear();
    }

    public void RefreshLore()
    {
        Clear();

        List<LoreEntity> lores = new List<LoreEntity>();
        foreach (LoreEntity lore in LoreDatabase.GetAll())
        {
            if (lore && lore.IsViewed())
                lores.Add(lore);
        }

        // Lower order values come first.
        lores.Sort((a, b) => a.order.CompareTo(b.order));

        foreach (LoreEntity lore in lores)
        {
            // Without a prefab no icons are made, and the detail falls back to its blank state.
            if (!loreIconPrefab)
                break;

            UI_JournalPanel_LoreIcon icon = Instantiate(loreIconPrefab, loreListContainer);
            icon.Initialize(lore, ShowLore);
            icons.Add(icon);
        }

        if (icons.Count > 0)
        {
            if (parentPanel)
                parentPanel.defaultSelectable = icons[0].gameObject;

            // Showing the first entry marks it read as well, so opening the tab reads it.
            ShowLore(icons[0].GetLoreEntity());
        }
        else
        {
            ShowLore(null);
        }
    }

    private void ShowLore(LoreEntity lore)
    {
        if (titleText)
            titleText.text = lore ? lore.journalTitle.ToString() : "";

        if (descriptionText)
            descriptionText.text = lore ? lore.journalDescription.ToString() : "";

        // The previous image is removed even when the new lore has none, leaving the container
        // empty.
        if (shownImage)
            Destroy(shownImage);

        if (lore && lore.journalImagePrefab && imageContainer)
            shownImage = Instantiate(lore.journalImagePrefab, imageContainer);

        // Only the first reading sets isChanged, so revisiting a read entry does not make the
        // journal save.
        if (lore && !lore.IsRead())
        {
            lore.MarkAsRead();

            if (parentPanel)
                parentPanel.isChanged = true;
        }
    }

    private void Clear()
    {
        foreach (UI_JournalPanel_LoreIcon icon in icons)
        {
            if (icon)
                Destroy(icon.gameObject);
        }

        icons.Clear();

        if (shownImage)
            Destroy(shownImage);
    }
}
