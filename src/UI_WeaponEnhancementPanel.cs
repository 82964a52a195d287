/*
 * Shows the upgrade choices for the player's current weapon as a list of buttons, lets the player
 * spend a reroll die, and confirms the chosen upgrade. Connect must run before the panel opens,
 * because OnOpened reads the player's dice and UpdateList reads the weapon controller. When
 * Open(Anvil) supplies an anvil, the choices come from that anvil; otherwise they come from the
 * weapon database. Each button reports focus through OnSelect and OnDeselect, which start or
 * cancel a delayed coroutine that fills the shared keyword viewer. Enhance asks for confirmation,
 * then equips the upgrade and closes the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FMODUnity;
using Myevan;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UI_WeaponEnhancementPanel : UIBase, IUIPlayerSettable, IUITooltipOpener
{
    [Header("Tooltip Keyword")]
    public UI_CharmTooltipKeyword keywordViewer;
    /// <summary>
    /// Handle of the running keyword fill. It is kept so that a new selection, a deselection or a
    /// reopening can stop the fill before it writes keywords for the wrong button.
    /// </summary>
    private Coroutine openKeywordsCoroutine;
    
    [Header("enhancement list")]
    public RectTransform tableZone;
    public UI_WeaponEnhancementButton buttonPrefab;
    public UI_WeaponEnhancementButton_Crossbow buttonPrefab_Crossbow;
    /// <summary>
    /// Buttons built by the last UpdateList call. Each one is unsubscribed and destroyed before the
    /// list is rebuilt.
    /// </summary>
    private List<UI_WeaponEnhancementButton> buttons = new List<UI_WeaponEnhancementButton>();
    private WeaponControllerSimple weaponController;
    private List<WeaponEntity> lastWeapons = new List<WeaponEntity>();
    
    private PlayerAvatar player;
    /// <summary>
    /// Set by Open(Anvil) and cleared in OnClosed. When present, the anvil's own list replaces the
    /// database list, and rerolls go through the anvil.
    /// </summary>
    private Anvil anvil;

    public LocalizedString enhancementMessage = new LocalizedString("UI_WeaponEnhancement");
    public LocalizedString rerollGuideString = new LocalizedString("UI_WeaponEnhancement_RerollGuide");
    public LocalizedString rerollCountGuideString = new LocalizedString("UI_WeaponEnhancement_RerollGuide_Count");

    [Header("Reroll")] 
    public StudioEventEmitter rerollSound;
    public CanvasGroup rerollButtonGroup;
    public TextMeshProUGUI rerollGuideText;
    public TextMeshProUGUI rerollCountGuideText;
    
    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }
    
    /// <summary>
    /// Caches the controller and avatar from the player object and subscribes to dice changes, so
    /// the reroll texts follow the player's count. Pair each call with Disconnect.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        weaponController = playerObject.GetComponent<WeaponControllerSimple>();
        player = playerObject.GetComponent<PlayerAvatar>();
        player.OnRerollDiceValueChangedClientside += SetRerollCount;
    }

    public void Disconnect()
    {
        weaponController = null;
        // The handler is removed before the reference is cleared; in the reverse order this line
        // would dereference null.
        player.OnRerollDiceValueChangedClientside -= SetRerollCount;
        player = null;
    }

    public override void OnOpened()
    {
        base.OnOpened();
        
        UpdateList();
        
        // Shows the current dice count right away instead of waiting for the next change event.
        SetRerollCount(player.rerollDice);

        // Clears keywords left from the previous opening and cancels a pending fill.
        keywordViewer.ClearKeyword();
        if (openKeywordsCoroutine != null)
        {
            StopCoroutine(openKeywordsCoroutine);
            openKeywordsCoroutine = null;
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();
        Showing = false;
        // Once the anvil is forgotten, a later plain Open lists database upgrades instead of the
        // anvil's.
        anvil = null;
    }

    public void UpdateList()
    {
        // Handlers are removed before Destroy because Unity destroys objects only at the end of
        // the frame, so the old buttons could still call back into this panel until then.
        foreach (var button in buttons)
        {
            button.OnSelect -= OnSelect;
            button.OnDeselect -= OnDeselect;
            Destroy(button.gameObject);
        }
        buttons.Clear();

        if (weaponController.currentWeapon)
        {
            var weaponEntity = WeaponDatabase.FindWeaponById(weaponController.currentWeapon.entityId);
            
            // Base number of choices; the EXTRAWEAPONCHOICES stat adds to it. The value only
            // decides whether rerolling is offered, not how many buttons are built.
            int showCount = 3;
            
            if (player)
            {
                showCount += player.GetCustomStatUnsafe("EXTRAWEAPONCHOICES");
            }
                
            var weaponList = WeaponDatabase.GetWeaponEnhancements(weaponEntity.id);

            // Reroll is offered only with an anvil and only when there are more upgrades than
            // choices shown. Example: a stat of 1 gives showCount 4; four upgrades hide the group
            // and five show it.
            if (!anvil || weaponList == null || weaponList.Count <= showCount)
            {
                rerollButtonGroup.gameObject.SetActive(false);
            }
            else
            {
                rerollButtonGroup.gameObject.SetActive(true);
            }

            
            if (anvil)
            {

                // The anvil's local list supplies the buttons. The crossbow prefab is used
                // whenever the current weapon is a WeaponSimple_Crossbow.
                foreach (var weapon in anvil.localWeaponList)
                {
                    if (weaponController.currentWeapon is WeaponSimple_Crossbow)
                    {
                        var btn = Instantiate(buttonPrefab_Crossbow, tableZone);
                        btn.SetWeaponMethod(this, weaponController.currentWeapon, weapon);
                        btn.OnSelect += OnSelect;
                        btn.OnDeselect += OnDeselect;
                        buttons.Add(btn);
                    }
                    else
                    {
                        var btn = Instantiate(buttonPrefab, tableZone);
                        btn.SetWeaponMethod(this, weaponController.currentWeapon, weapon);
                        btn.OnSelect += OnSelect;
                        btn.OnDeselect += OnDeselect;
                        buttons.Add(btn);
                    }
                }
            }
            else if(weaponList != null)
            {
                // Without an anvil, every database upgrade for the weapon gets a button.
                foreach (var weapon in weaponList)
                {
                    UI_WeaponEnhancementButton btn;
                        
                    if (weaponController.currentWeapon is WeaponSimple_Crossbow)
                    {
                        btn = Instantiate(buttonPrefab_Crossbow, tableZone);
                    }
                    else
                    {
                        btn = Instantiate(buttonPrefab, tableZone);
                    }
                    btn.SetWeaponMethod(this, weaponController.currentWeapon, weapon);
                    btn.OnSelect += OnSelect;
                    btn.OnDeselect += OnDeselect;   
                    buttons.Add(btn);
                }
            }
        }

        // The first button becomes defaultSelectable; an empty list leaves that field unchanged.
        if (buttons.Count > 0)
        {
            defaultSelectable = buttons[0].gameObject;
        }
    }

    /// <summary>
    /// Stores the anvil before opening, so the list built for this opening draws on it.
    /// </summary>
    public void Open(Anvil anvil)
    {
        this.anvil = anvil;
        Open();
    }

    /// <summary>
    /// Spends one die before the reroll request; with zero or fewer dice nothing happens. With an
    /// anvil, the anvil performs the reroll; otherwise the list is rebuilt from the database.
    /// </summary>
    public void Reroll()
    {
        if (player.rerollDice <= 0)
            return;
        
        Debug.Log("Request Weapon Enhancement Reroll From UI");
        player.AddDice(-1);
        
        if (anvil)
        {
            anvil.Reroll(player);
        }
        else
        {
            UpdateList();
        }

        if (rerollSound)
        {
            rerollSound.Play();
        }
    }

    /// <summary>
    /// Chooses the reroll group's look case by case, in this order: dice left means fully visible
    /// and usable; no dice with maxRerollDice 0 means invisible; count 0 means half transparent and
    /// disabled; anything else is usable. The first check reads player.rerollDice, not count.
    /// Example: rerollDice 0, maxRerollDice 2 and count 0 give alpha 0.5.
    /// </summary>
    private void SetRerollCount(int count)
    {
        rerollGuideText.text =
            Loc.Convert(rerollGuideString.ToString());
        rerollCountGuideText.text =
            Loc.Convert(rerollCountGuideString.ToString(), "REROLL",count.ToString());
        
        if (player.rerollDice > 0)
        {
            rerollButtonGroup.interactable = true;
            rerollButtonGroup.alpha = 1f;
        }
        else if (player.maxRerollDice == 0)
        {
            rerollButtonGroup.interactable = false;
            rerollButtonGroup.alpha = 0f;
        }
        else if (count == 0)
        {
            rerollButtonGroup.interactable = false;
            rerollButtonGroup.alpha = 0.5f;
        }
        else
        {
            rerollButtonGroup.interactable = true;
            rerollButtonGroup.alpha = 1f;
        }
       
    }
    
    /// <summary>
    /// Asks for confirmation using the upgraded weapon's name. Only the confirmation callback
    /// equips that weapon by id, notifies the anvil and closes the panel.
    /// </summary>
    public void Enhance(UI_WeaponEnhancementButton button)
    {
        var weapon = button.enhancementMetadata.enhanced;
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(Loc.Convert(enhancementMessage.ToString(), "WEAPONNAME", weapon.Name), () =>
        {
            var weaponId = weapon.id;
            weaponController.EquipWeapon(force:false, weaponId);
            
            if (anvil)
            {
                anvil.EnhanceClient();
            }
            Close();
        });
    }

    /// <summary>
    /// Restarts the keyword fill for the newly selected button and cancels any fill still waiting
    /// for the previous one.
    /// </summary>
    public void OnSelect(UI_WeaponEnhancementButton button)
    {
        keywordViewer.ClearKeyword();
        if (openKeywordsCoroutine != null)
        {
            StopCoroutine(openKeywordsCoroutine);
            openKeywordsCoroutine = null;
        }

        openKeywordsCoroutine = StartCoroutine(OpenKeywordsCoroutine(button));
    }
    
    /// <summary>
    /// Yield instructions are reused across runs; WaitForSeconds counts scaled game time.
    /// </summary>
    WaitForEndOfFrame wff = new WaitForEndOfFrame();
    WaitForSeconds wfs = new WaitForSeconds(0.3f);

    private IEnumerator OpenKeywordsCoroutine(UI_WeaponEnhancementButton button)
    {
        
        // Moves the viewer to the button's anchor before waiting, so the clamping below starts
        // from that spot.
        keywordViewer.transform.position = button.keywordTooltipPosition.position;

        // Waits past the end of the frame plus 0.3 s so the effect text has been laid out. Moving
        // the selection quickly cancels the fill before it runs.
        yield return wff;
        yield return wfs;
        
        var text = button.effectText;
        
        // A set, so a keyword linked more than once appears only once.
        HashSet<string> keywords = new HashSet<string>();
        
        // Adds each link id in the effect text. Then, for each connected detail entity, it adds
        // every <tag=...> value in that entity's description whose own entity has displayDetails
        // set. Example: a description containing <tag=Burn> adds the Burn entity's keyword.
        for (int i = 0; i < text.textInfo.linkCount; i++)
        {
            var linkInfo = text.textInfo.linkInfo[i];
            keywords.Add(linkInfo.GetLinkID());
            
            foreach (var connected in KeywordDatabase.GetConnecteDetailEntity(linkInfo.GetLinkID()))
            {
                var connectedMatch =
                    Regex.Matches(connected.description.ToString(), "<tag=(.*?)>");
                List<string> linkedKey = new List<string>();
                foreach (Match match in connectedMatch)
                {
                    if (match.Groups.Count > 1)
                    {
                        linkedKey.Add(match.Groups[1].Value);
                    }
                }

                foreach (var key in linkedKey)
                {
                    var find = KeywordDatabase.GetEntity(key);
                    if (find != null)
                    {
                        if (find.displayDetails)
                            keywords.Add(find.keyword);
                    }
                }
            }
        }
        
        // Ids without an entity are skipped, and descriptions containing an opening parenthesis
        // pass through Korean.ReplaceJosa before display.
        foreach (var word in keywords)
        {
            var entity = KeywordDatabase.GetEntity(word);
            
            if (entity != null)
            {
                var des = KeywordDatabase.Convert(entity.GetRawDescription());
                if (des.Contains("("))
                {
                    des = Korean.ReplaceJosa(des);
                }
                keywordViewer.AddKeyword(entity.Convert(), des);
            }
            
        }

        // Forces the layout now so that sizeDelta and preferredHeight below include the added
        // keywords.
        LayoutRebuilder.ForceRebuildLayoutImmediate(keywordViewer.rectTransform);

        // Shifts the viewer left by the distance its right edge extends past the panel width.
        // Example: panel width 800, x 700 and viewer width 200 give posX 900 and leftDiff -100, so
        // the new x is 600.
        var posX = keywordViewer.rectTransform.anchoredPosition.x + keywordViewer.rectTransform.sizeDelta.x;
        var leftDiff = rectTransform.rect.width - posX;
        if (leftDiff < 0)
        {
            var viewerAnchoredPosition = keywordViewer.rectTransform.anchoredPosition;
            viewerAnchoredPosition.x += leftDiff;
            keywordViewer.rectTransform.anchoredPosition = viewerAnchoredPosition;
        }

        // Does the same for the bottom, with the panel height minus 60 as the limit. Example:
        // height 600, y -400 and viewer height 300 give posY -700 and bottomDiff -160, so y moves
        // up to -240.
        var posY = keywordViewer.rectTransform.anchoredPosition.y - keywordViewer.verticalLayoutGroup.preferredHeight;
        var bottomDiff = rectTransform.rect.height - 60 + posY;
        if (bottomDiff < 0)
        {
            var viewerAnchoredPosition = keywordViewer.rectTransform.anchoredPosition;
            viewerAnchoredPosition.y -= (bottomDiff);
            keywordViewer.rectTransform.anchoredPosition = viewerAnchoredPosition;
        }
        
        
        
        // Clears the handle so later cancels skip the finished coroutine.
        openKeywordsCoroutine = null;
    }

    /// <summary>
    /// Removes the keywords and cancels a pending fill when focus leaves a button.
    /// </summary>
    public void OnDeselect(UI_WeaponEnhancementButton button)
    {
        keywordViewer.ClearKeyword();
        if (openKeywordsCoroutine != null)
        {
            StopCoroutine(openKeywordsCoroutine);
            openKeywordsCoroutine = null;
        }
    }
}
