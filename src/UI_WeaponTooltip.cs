/*
 * Tooltip for a weapon: icon, name, skill rows, a list of add-on effects, crossbow stats for
 * crossbows, and a keyword viewer beside it. Open accepts either a live WeaponSimple or a
 * WeaponEntity, whose main prefab supplies actions, add-ons and crossbow defaults; any other data
 * stops after the base open. A coroutine fills the keyword viewer after a short real-time delay,
 * and it is skipped when the tooltip is attached to a world target. Callers such as weapon icons
 * may call SetKeywordViewerPosition after Open to choose the viewer's side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Myevan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_WeaponTooltip : UI_BaseTooltip, IUIPlayerSettable
{
    [Header("Name")]
    public TextMeshProUGUI weaponNameText;
    public Image weaponIconImage;

    [Header("Effect")]
    public TextMeshProUGUI effectNameLabel;
    public TextMeshProUGUI effectText;
    public RectTransform[] effectLines;

    [Header("Unique")]
    public LocalizedString weaponUniqueEffect = new LocalizedString("UI_WeaponTooltip_UniqueEffect");

    [Header("Weapon Skill")]
    public TextMeshProUGUI actionNameLabel;
    public UI_WeaponSkillTooltip[] actionElements;

    [Header("Crossbow Info")]
    public GameObject crossbowInfoObject;
    public TextMeshProUGUI crossbowAmmoText;
    public TextMeshProUGUI crossbowMagazineText;
    public TextMeshProUGUI crossbowReloadText;
    public TextMeshProUGUI crossbowFireIntervalText;
    
    
    
    [Header("Keyword")]
    public UI_CharmTooltipKeyword keywordViewer;
    /// <summary>
    /// Pending keyword fill; stopped on every reopen and on close.
    /// </summary>
    private Coroutine openKeywordsCoroutine;

    /// <summary>
    /// Set by Connect and cleared by Disconnect.
    /// </summary>
    UnitAvatar currentPlayerAvatar;

    public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        base.Open(target, attached, offset, data);
        
        WeaponEntity weaponEntity = null;
        MicroActionInformation[] weaponActions = null;
        WeaponAddon[] weaponAddons = null;
        // Hidden first, so the tooltip does not keep stats from a previous crossbow when it shows
        // another weapon.
        crossbowInfoObject.SetActive(false);
        
        if (data is WeaponSimple weaponSimple)
        {
            weaponEntity = WeaponDatabase.FindWeaponById(weaponSimple.entityId);
            weaponActions = weaponSimple.actions;
            weaponAddons = weaponSimple.addons;

            if (weaponSimple is WeaponSimple_Crossbow crossbow)
            {
                crossbowInfoObject.SetActive(true);
                // Live weapons show their current magazine capacity, while the entity path below
                // shows defaultMagazineCapacity. Fire rate is the inverse of the interval: with
                // the 0.# format, 0.4 s gives 2.5 and 0.3 s gives 3.3.
                crossbowAmmoText.text = crossbow.currentMagazineCapacity.ToString();
                crossbowMagazineText.text = crossbow.defaultMagazineCount.ToString();
                crossbowReloadText.text = crossbow.reloadTime.ToString("0.#");
                crossbowFireIntervalText.text = (1f / crossbow.fireIntervalTimer.time).ToString("0.#");
            }
        }
        else if (data is WeaponEntity weapon)
        {
            weaponEntity = weapon;
            // An entity with no main prefab, or whose prefab has no WeaponSimple, shows no skills
            // or effects.
            if (weaponEntity.mainWeaponPrefab != null)
            {
                var weaponSimple1 = weaponEntity.mainWeaponPrefab.GetComponent<WeaponSimple>();
                if (weaponSimple1 != null)
                {
                    weaponActions = weaponSimple1.actions;
                    weaponAddons = weaponSimple1.addons;
                }
                
                if( weaponSimple1 is WeaponSimple_Crossbow crossbow)
                {
                    crossbowInfoObject.SetActive(true);
                    crossbowAmmoText.text = crossbow.defaultMagazineCapacity.ToString();
                    crossbowMagazineText.text = crossbow.defaultMagazineCount.ToString();
                    crossbowReloadText.text = crossbow.reloadTime.ToString("0.#");
                    crossbowFireIntervalText.text = (1f / crossbow.fireIntervalTimer.time).ToString("0.#");
                }
            }
        }
        
        // Unknown data or a failed lookup leaves the rest of the tooltip as it was.
        if (weaponEntity == null)
            return;

        weaponIconImage.sprite = weaponEntity.icon;
        weaponIconImage.rectTransform.sizeDelta = new Vector2(weaponIconImage.preferredWidth, weaponIconImage.preferredHeight);
        weaponNameText.text =(weaponEntity.aName.ToString());
        var actionExist = weaponActions != null && weaponActions.Length != 0;
        actionNameLabel.gameObject.SetActive(actionExist);
        // Every row is hidden first, then as many as both arrays allow are shown. Skills beyond
        // the number of rows are not displayed.
        foreach (var actionElement in actionElements)
        {
            actionElement.gameObject.SetActive(false);
        }
        if(actionExist)
        {
            for (int i = 0;  i < weaponActions.Length && i < actionElements.Length; i++)
            {
                actionElements[i].gameObject.SetActive(true);
                actionElements[i].Open(weaponActions[i]);
            }
        }
        
        // The effect text, its label and the effect lines are shown or hidden together.
        var effectExist = weaponAddons != null && weaponAddons.Length != 0;

        effectText.gameObject.SetActive(effectExist);
        effectNameLabel.gameObject.SetActive(effectExist);
        foreach (var line in effectLines)
        {
            line.gameObject.SetActive(effectExist);
        }

        if (effectExist)
        {
            // Each add-on becomes an indented bullet line, and Trim drops the final newline from
            // AppendLine. Example: two add-ons give two lines joined by one newline.
            StringBuilder sb = new StringBuilder();
            foreach (var addon in weaponAddons)
            {
                sb.AppendLine($"- <indent=10>{addon.GetEffectText()}</indent>");
            }

            effectText.text = sb.ToString().Trim();
        }

        // Clears keywords from the previous target and cancels its pending fill.
        keywordViewer.ClearKeyword();
        if (openKeywordsCoroutine != null)
        {
            StopCoroutine(openKeywordsCoroutine);
            openKeywordsCoroutine = null;
        }
        // Keyword lookup runs only for tooltips that are not attached to a world target.
        if (!attachedWorldTarget)
        {
            openKeywordsCoroutine = this.StartCoroutine(OpenKeywordsCoroutine());
        }

        // Puts the viewer on the right by default; callers may change the side afterwards.
        SetKeywordViewerPosition(1);
    }

    public void Connect(GameObject playerObject)
    {
        currentPlayerAvatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {
        currentPlayerAvatar = null;
    }

    /// <summary>
    /// Closing clears the viewer and stops a pending fill, so the fill cannot populate a closed
    /// tooltip.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();
        keywordViewer.ClearKeyword();
        if (openKeywordsCoroutine != null)
        {
            StopCoroutine(openKeywordsCoroutine);
            openKeywordsCoroutine = null;
        }
    }

    WaitForEndOfFrame wff = new WaitForEndOfFrame();
    /// <summary>
    /// Real-time wait, so the delay elapses even when Time.timeScale is zero.
    /// </summary>
    WaitForSecondsRealtime wfs = new WaitForSecondsRealtime(0.3f);

    private IEnumerator OpenKeywordsCoroutine()
    {
        yield return wff;
        yield return wfs;

        
        // Runs only when add-ons produced effect text; otherwise the viewer stays empty.
        if (effectText.gameObject.activeSelf)
        {
            HashSet<string> keywords = new HashSet<string>();

            // Collects each link id in the text. For each connected detail entity, it also
            // collects every <tag=...> value whose entity has displayDetails set; the set removes
            // duplicates.
            void TraverseLinkInfo(TMP_Text text)
            {
                for (int i = 0; i < text.textInfo.linkCount; i++)
                {
                    var linkInfo = text.textInfo.linkInfo[i];
                    keywords.Add(linkInfo.GetLinkID());

                    void ExploreConnectedEntities(string id)
                    {
                        foreach (var connected in KeywordDatabase.GetConnecteDetailEntity(id))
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

                            void ProcessLinkedKeywords(string key)
                            {
                                var find = KeywordDatabase.GetEntity(key);
                                if (find != null)
                                {
                                    if (find.displayDetails)
                                        keywords.Add(find.keyword);
                                }
                            }
                            
                            foreach (var key in linkedKey)
                            {
                                ProcessLinkedKeywords(key);
                            }
                        }
                    }
                    
                    ExploreConnectedEntities(linkInfo.GetLinkID());
                }
            }

            TraverseLinkInfo(effectText);
            
            // Skips ids without an entity and passes descriptions containing '(' through
            // Korean.ReplaceJosa.
            void PresentKeywords(string word)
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

            foreach (var word in keywords)
            {
                PresentKeywords(word);
            }
        }
        
        
        // Clears the handle so later stops skip the finished coroutine.
        openKeywordsCoroutine = null;
    }

    /// <summary>
    /// A negative dir hangs the viewer from the top-left corner, with its right edge 4 units
    /// outside, so it extends leftward. Zero or positive hangs it from the top-right corner,
    /// extending rightward, because Mathf.Sign returns 1 for 0.
    /// </summary>
    public void SetKeywordViewerPosition(int dir)
    {
        if(Mathf.Sign(dir) == -1)
        {
            keywordViewer.rectTransform.anchorMax = new Vector2(0, 1f);
            keywordViewer.rectTransform.anchorMin = new Vector2(0, 1f);
            keywordViewer.rectTransform.pivot = new Vector2(1f, 1f);
            keywordViewer.rectTransform.anchoredPosition = new Vector2(-4, 0f);
        }
        else
        {
            keywordViewer.rectTransform.anchorMax = new Vector2(1f, 1f);
            keywordViewer.rectTransform.anchorMin = new Vector2(1f, 1f);
            keywordViewer.rectTransform.pivot = new Vector2(0f, 1f);
            keywordViewer.rectTransform.anchoredPosition = new Vector2(4, 0f);
        }
    }
}
