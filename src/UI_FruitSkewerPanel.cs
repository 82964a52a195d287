/*
 * Lets the player pick up to a set number of fruits, each a category with a signed value, and
 * shows the summed effect per category. OnOpened builds one category icon per category from the
 * player's unlocked charms, then restores the saved selection. OnClosed saves the selection and
 * destroys the icons it created. AddFruit and RemoveFruit keep the selected-icon dictionary and
 * the per-category counts in step, then RefreshCategoryButtonLockState recomputes the locks. An
 * optional adaptive item drop bonus takes one slot while selected, and Connect must run before
 * opening.
 */
using Febucci.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System;
using UnityEngine.UI;

public class UI_FruitSkewerPanel : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Total slot cap. The adaptive item drop bonus counts as one slot against it when selected, so
    /// with the default 5 and the bonus on, only four fruits fit.
    /// </summary>
    public int maxSelectedFruitCount = 5;
    /// <summary>
    /// Per-category cap on selected fruits, counted regardless of sign. With 2, one positive and
    /// one negative fruit of a category already fill it.
    /// </summary>
    public int maxSelectedFruitCountByCategory = 2;

    private PlayerSpawner playerSpawner;

    /// <summary>
    /// Category icons keyed by category name, built in OnOpened and destroyed in OnClosed.
    /// </summary>
    private Dictionary<string, UI_FruitSkewerCategoryIcon> fruitIconList = new Dictionary<string, UI_FruitSkewerCategoryIcon>();
    /// <summary>
    /// Categories in the order they were first found in OnOpened; ResetFruitSkewer walks this list
    /// to zero the counts.
    /// </summary>
    private List<string> categoryList = new List<string>();

    /// <summary>
    /// One selected fruit. It has no equality override, so as a dictionary key it matches by
    /// reference, and two fruits with the same category and value are separate entries.
    /// </summary>
    public class FruitData
    {
        public string category;
        public int value;
    }

    /// <summary>
    /// Each selected fruit mapped to its shown icon. The key count is the number of fruits, not
    /// counting the bonus.
    /// </summary>
    private Dictionary<FruitData, UI_FruitSkewerSelectedIcon> selectedFruitDataPairList = new Dictionary<FruitData, UI_FruitSkewerSelectedIcon>();
    /// <summary>
    /// Number of selected fruits per category. There is an entry for every category that has an
    /// icon, and AddFruit and RefreshCategoryButtonLockState index it directly.
    /// </summary>
    private Dictionary<string, int> categorySelectedCount = new Dictionary<string, int>();
    /// <summary>
    /// Last count written to fruitCountText, so the text is only rebuilt when the count changes.
    /// </summary>
    private int pevCurSelectedFruitCount;

    public RectTransform tooltipPosition;
    public LocalizedString maxSelectedFruitCountMessage;
    public TextMeshProUGUI fruitCountText;

    public GameObject resetButtonObj;

    [Header("Adaptive Item Drop Bonus")]
    public GameObject adaptiveItemDropBonusEnabledMessageObj;
    public GameObject adaptiveItemDropBonusSelectedButtonObj;
    public GameObject adaptiveItemDropBonusSelectLimitMessageObj;
    public UI_BratavexButton adaptiveItemDropBonusOnButton;
    public UI_BratavexButton adaptiveItemDropBonusOffButton;
    /// <summary>
    /// Whether the bonus currently takes a slot; it is saved with the selection and read back in
    /// OnOpened.
    /// </summary>
    private bool adaptiveItemDropBonusSelected;

    [Header("Category Fruit")]
    public Transform fruitIconContainer;
    public UI_FruitSkewerCategoryIcon fruitIconPrefab;

    [Header("Selected Fruit")]
    public Transform selectedFruitContainer_Plus;
    public Transform selectedFruitContainer_Minus;
    public UI_FruitSkewerSelectedIcon selectedFruitPrefab;

    [Header("Quick Select Guide")]
    public GameObject quickSelectGuide;

    [Header("Effect Info")]
    public Transform effectInfoContainer;
    public UI_FruitSkewerEffectInfo effectInfoPrefab;

    private Dictionary<string, UI_FruitSkewerEffectInfo> effectInfoList = new Dictionary<string, UI_FruitSkewerEffectInfo>();

    public LocalizedString sapphireBonusEnabledMessage = new LocalizedString("UI_FruitSkewerPanel_SapphireBonusEnabledMessage");
    [Header("Sapphire Bonus")]
    public TextMeshProUGUI sapphireBonusEnabledMessageText;

    [Header("Sound")]
    public FMODUnity.StudioEventEmitter addFruitSound;
    public FMODUnity.StudioEventEmitter removeFruitSound;

    [Header("Tutorial")]
    public LocalizedString fruitSkewerTutorialTitle = new LocalizedString("UI_FruitSkewerPanel_TutorialTitle");
    public RectTransform[] fruitSkewerTutorialImagePrefab = new RectTransform[0];
    public RectTransform[] fruitSkewerTutorialTextPrefab = new RectTransform[0];
    /// <summary>
    /// Waits 0.4 seconds and shows the tutorial box. It then clears the save flag that OnOpened
    /// checks, so the tutorial stops opening once it has been shown.
    /// </summary>
    private System.Collections.IEnumerator OpenFruitSkewerTutorial()
    {
        yield return new WaitForSeconds(0.4f);

        UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(fruitSkewerTutorialTitle.ToString(),
            fruitSkewerTutorialImagePrefab, fruitSkewerTutorialTextPrefab);

        SaveManager.Current.SetBool("FruitSkewerTutorial", false);
        SaveManager.Save(true, false);

    }

    public void Connect(GameObject playerObject)
    {
        playerSpawner = playerObject.GetComponent<PlayerSpawner>();
    }

    public void Disconnect()
    {
        playerSpawner = null;
    }

    /// <summary>
    /// Each frame this refreshes the count text and shows the reset button only while a fruit or
    /// the bonus is selected. For controls other than keyboard and mouse, it also shows the quick
    /// select guide and handles its shortcut.
    /// </summary>
    private void Update()
    {
        int curSelectedFruitCount = selectedFruitDataPairList.Count;

        if (adaptiveItemDropBonusSelected)
        {
            curSelectedFruitCount += 1;
        }

        if (pevCurSelectedFruitCount != curSelectedFruitCount)
        {
            pevCurSelectedFruitCount = curSelectedFruitCount;
            fruitCountText.text = $"{curSelectedFruitCount} / {maxSelectedFruitCount}";
        }

        if (curSelectedFruitCount > 0)
        {
            resetButtonObj.SetActive(true);
        }
        else
        {
            resetButtonObj.SetActive(false);
        }

        if (ControlsChangeHandler.Current && !ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
        {
            if (!quickSelectGuide.activeSelf)
            {
                quickSelectGuide.SetActive(true);
            }

            // On the throw-item action, focus jumps to the bonus button if the bonus is on,
            // otherwise to the selected fruit icon with the lowest sibling index. This only
            // happens while some UI object already has focus.
            if ((selectedFruitDataPairList.Count > 0 || adaptiveItemDropBonusSelected) &&
                UIInputModule.current.throwItemControlAction.action.WasPressedThisFrame())
            {
                if (EventSystem.current.currentSelectedGameObject)
                {
                    if (adaptiveItemDropBonusSelected)
                    {
                        EventSystem.current.SetSelectedGameObject(adaptiveItemDropBonusSelectedButtonObj);
                    }
                    else
                    {
                        var playerControlledCharms = selectedFruitDataPairList.Values.ToList();
                        playerControlledCharms.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
                        EventSystem.current.SetSelectedGameObject(playerControlledCharms[0].gameObject);
                    }
                }
            }
        }
        else
        {
            if (quickSelectGuide.activeSelf)
            {
                quickSelectGuide.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Requires Connect first and a prior OnClosed, since icons and counts are added with Add and a
    /// leftover key would throw on a duplicate category.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();

        List<string> tmpCategoryList = new List<string>();
        int i;
        foreach (int itemId in playerSpawner.unlockedCharms)
        {
            ItemEntity itemEntity = ItemDatabase.FindItemById(itemId);
            // Disabled and hidden items contribute no categories.
            if (itemEntity.activeType == EItemActiveType.Disabled || itemEntity.activeType == EItemActiveType.Hidden)
                continue;

            foreach (string category in itemEntity.categories)
            {
                // A category shared by several charms gets one icon, and categories missing from
                // the database are skipped.
                if (tmpCategoryList.Contains(category))
                {
                    continue;
                }

                ItemCategoryEntity itemCategoryEntity = ItemDatabase.FindItemCategory(category);
                if (itemCategoryEntity == null)
                {
                    continue;
                }

                tmpCategoryList.Add(category);

                UI_FruitSkewerCategoryIcon categoryIcon = Instantiate(fruitIconPrefab, fruitIconContainer);
                categoryIcon.Initialize(this, itemCategoryEntity);
                fruitIconList.Add(category, categoryIcon);

                categorySelectedCount.Add(category, 0);
            }
        }

        categoryList = tmpCategoryList.ToList();

        // Every sapphire bonus category needs an icon here, since the indexer throws on a missing
        // key.
        foreach (string sapphireBonusCategory in playerSpawner.sapphireBonusCategoryList)
        {
            fruitIconList[sapphireBonusCategory].ActivateSapphireBonus();
        }

        // A missing save value defaults to 1, so the bonus starts selected on first open.
        if (SaveManager.Current.GetInt("FruitSkewer_AdaptiveItemDropBonus", 1) > 0)
        {
            adaptiveItemDropBonusOnButton.interactable = false;
            adaptiveItemDropBonusOffButton.interactable = true;
            adaptiveItemDropBonusSelectLimitMessageObj.SetActive(true);
            adaptiveItemDropBonusEnabledMessageObj.SetActive(true);
            adaptiveItemDropBonusSelectedButtonObj.SetActive(true);
            adaptiveItemDropBonusSelected = true;
        }
        else
        {
            adaptiveItemDropBonusOnButton.interactable = true;
            adaptiveItemDropBonusOffButton.interactable = false;
            adaptiveItemDropBonusSelectLimitMessageObj.SetActive(false);
            adaptiveItemDropBonusEnabledMessageObj.SetActive(false);
            adaptiveItemDropBonusSelectedButtonObj.SetActive(false);
            adaptiveItemDropBonusSelected = false;
        }

        // Each saved fruit is restored with isForce, so the caps and the opposite-value cancel are
        // all bypassed and the saved list comes back as it was.
        int curLength = SaveManager.Current.GetInt("FruitSkewer_FruitCount", 0);
        for (i = 0; i < curLength; i++)
        {
            string category = SaveManager.Current.GetString($"FruitSkewer_Fruit{i}_Category", "");
            int value = SaveManager.Current.GetInt($"FruitSkewer_Fruit{i}_Value", 0);

            // A category can still be known to the database but have no icon, and AddFruit would
            // then throw on the dictionary lookup, so only categories with an icon are restored.
            if (categorySelectedCount.ContainsKey(category))
            {
                AddFruit(category, value, true);
            }
        }

        // AddFruit does not rebuild the effect list, so it is rebuilt once after the restore.
        UpdateEffectInfo();

        if(SaveManager.Current.GetBool("FruitSkewerTutorial", true))
        {
            StartCoroutine(OpenFruitSkewerTutorial());
        }

        // Runs even when no fruit was restored, so the locks reflect the bonus state.
        RefreshCategoryButtonLockState();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // Saves before the dictionaries are cleared, since the save reads the selected fruits.
        SaveFruitSkewerData();

        foreach (UI_FruitSkewerCategoryIcon categoryIcon in fruitIconList.Values)
        {
            Destroy(categoryIcon.gameObject);
        }
        fruitIconList.Clear();

        foreach (UI_FruitSkewerSelectedIcon selectedIcon in selectedFruitDataPairList.Values)
        {
            Destroy(selectedIcon.gameObject);
        }
        selectedFruitDataPairList.Clear();

        foreach (UI_FruitSkewerEffectInfo effectInfo in effectInfoList.Values)
        {
            Destroy(effectInfo.gameObject);
        }
        effectInfoList.Clear();

        categorySelectedCount.Clear();
    }

    public void EatFruitSkewer()
    {
        Close();
    }

    /// <summary>
    /// Clears every fruit and the bonus. The deactivate path already refreshes the locks, hence the
    /// else.
    /// </summary>
    public void ResetFruitSkewer()
    {
        foreach (KeyValuePair<FruitData, UI_FruitSkewerSelectedIcon> kvp in selectedFruitDataPairList)
        {
            Destroy(kvp.Value.gameObject);
        }
        selectedFruitDataPairList.Clear();

        foreach (string category in categoryList)
        {
            if (categorySelectedCount.ContainsKey(category))
            {
                categorySelectedCount[category] = 0;
            }
        }

        foreach (KeyValuePair<string, UI_FruitSkewerCategoryIcon> kvp in fruitIconList)
        {
            kvp.Value.SetSelectedCount(0, 0);
        }

        if (adaptiveItemDropBonusSelected)
        {
            AdaptiveItemDropBonusDeactivate();
        }
        else
        {
            RefreshCategoryButtonLockState();
        }

        UpdateEffectInfo();
    }

    /// <summary>
    /// Writes the count, then each fruit's category and value under an index key in the
    /// dictionary's enumeration order, which is the order OnOpened restores them in. Keys from a
    /// longer earlier save stay in place but are ignored because of the count.
    /// </summary>
    private void SaveFruitSkewerData()
    {
        SaveManager.Current.SetInt("FruitSkewer_FruitCount", selectedFruitDataPairList.Count);
        int i = 0;
        foreach (FruitData fruitData in selectedFruitDataPairList.Keys)
        {
            SaveManager.Current.SetString($"FruitSkewer_Fruit{i}_Category", fruitData.category);
            SaveManager.Current.SetInt($"FruitSkewer_Fruit{i}_Value", fruitData.value);
            i++;
        }

        SaveManager.Current.SetInt("FruitSkewer_AdaptiveItemDropBonus", (adaptiveItemDropBonusSelected ? 1 : 0));

        SaveManager.Save(true, false);
        playerSpawner.LocalDataStorage.UpdateFruitSkewerBonus();
    }

    /// <summary>
    /// Adds one fruit, or cancels one. Unless forced, picking a value whose negation is already
    /// selected in that category removes that fruit instead. Example: with a +1 fruit of a category
    /// selected, AddFruit(category, -1) removes it and adds nothing.
    /// </summary>
    public void AddFruit(string category, int value, bool isForce = false)
    {
        if (!isForce)
        {
            bool isDeleting = false;
            int reversedValue = value * -1;
            foreach (FruitData fruitData in selectedFruitDataPairList.Keys)
            {
                if (fruitData.category == category && fruitData.value == reversedValue)
                {
                    RemoveFruit(fruitData);
                    isDeleting = true;
                    break;
                }
            }

            if (isDeleting)
            {
                return;
            }
        }

        // A full category is refused silently, while a full total shows a message below.
        if (categorySelectedCount[category] >= maxSelectedFruitCountByCategory && !isForce)
            return;

        // With the bonus on and four fruits, this count is 5, which reaches the default cap.
        int curSelectedFruitCount = selectedFruitDataPairList.Count;
        if (adaptiveItemDropBonusSelected)
        {
            curSelectedFruitCount += 1;
        }

        if (curSelectedFruitCount >= maxSelectedFruitCount && !isForce)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(maxSelectedFruitCountMessage.ToString(), 3f, false);
            return;
        }

        FruitData data = new FruitData()
        {
            category = category,
            value = value,
        };
        // Positive values go in the plus container; zero and negative values go in the minus
        // container.
        UI_FruitSkewerSelectedIcon selectedIcon = Instantiate(selectedFruitPrefab, value > 0 ? selectedFruitContainer_Plus : selectedFruitContainer_Minus);
        selectedIcon.Initialize(this, data);
        // Only positive fruits of a sapphire bonus category get the sparkle, matching the check in
        // UpdateEffectInfo.
        if (playerSpawner.sapphireBonusCategoryList.Contains(category) && value > 0)
        {
            selectedIcon.ActivateSapphireBonus();
        }

        selectedFruitDataPairList.Add(data, selectedIcon);
        categorySelectedCount[category] += 1;

        if (categorySelectedCount[category] >= maxSelectedFruitCountByCategory)
        {
            fruitIconList[category].SetLimitMessageBox(true);
        }

        // Now includes the fruit just added. Reaching the cap marks every category as limited and,
        // if the bonus is off, blocks turning it on.
        curSelectedFruitCount += 1;

        if (curSelectedFruitCount >= maxSelectedFruitCount)
        {
            foreach (KeyValuePair<string, UI_FruitSkewerCategoryIcon> kvp in fruitIconList)
            {
                kvp.Value.SetLimitMessageBox(true);
            }

            if (!adaptiveItemDropBonusSelected)
            {
                adaptiveItemDropBonusOnButton.interactable = false;
                adaptiveItemDropBonusSelectLimitMessageObj.SetActive(true);
            }
        }

        if (addFruitSound)
        {
            addFruitSound.Play();
        }

        RefreshCategoryButtonLockState();
    }

    /// <summary>
    /// Does nothing for a fruit not in the selection. It leaves the effect list as it is, so
    /// callers refresh it afterwards.
    /// </summary>
    public void RemoveFruit(FruitData data)
    {
        if (!selectedFruitDataPairList.ContainsKey(data))
            return;

        Destroy(selectedFruitDataPairList[data].gameObject);
        selectedFruitDataPairList.Remove(data);

        categorySelectedCount[data.category] -= 1;

        int curSelectedFruitCount = selectedFruitDataPairList.Count;

        if (adaptiveItemDropBonusSelected)
        {
            curSelectedFruitCount += 1;
        }
        else
        {
            // A freed slot means the bonus could fit again, so its on button is re-enabled while
            // it is off.
            adaptiveItemDropBonusOnButton.interactable = true;
            adaptiveItemDropBonusOffButton.interactable = false;
            adaptiveItemDropBonusSelectLimitMessageObj.SetActive(false);
        }

        // Below the cap, only categories that are also below their own cap drop the limit message.
        if (curSelectedFruitCount < maxSelectedFruitCount)
        {
            foreach (KeyValuePair<string, UI_FruitSkewerCategoryIcon> kvp in fruitIconList)
            {
                if (categorySelectedCount[kvp.Key] < maxSelectedFruitCountByCategory)
                {
                    kvp.Value.SetLimitMessageBox(false);
                }
            }
        }

        // The removed icon is destroyed. For controls other than keyboard and mouse, focus moves
        // to the bonus button or to the first remaining fruit icon so it is not lost.
        if (ControlsChangeHandler.Current && !ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
        {
            if (selectedFruitDataPairList.Count > 0)
            {
                if (adaptiveItemDropBonusSelected)
                {
                    EventSystem.current.SetSelectedGameObject(adaptiveItemDropBonusSelectedButtonObj);
                }
                else
                {
                    var playerControlledCharms = selectedFruitDataPairList.Values.ToList();
                    playerControlledCharms.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
                    EventSystem.current.SetSelectedGameObject(playerControlledCharms[0].gameObject);
                }
            }
            else if (adaptiveItemDropBonusSelected)
            {
                EventSystem.current.SetSelectedGameObject(adaptiveItemDropBonusSelectedButtonObj);
            }
        }

        if (removeFruitSound)
        {
            removeFruitSound.Play();
        }

        RefreshCategoryButtonLockState();
    }

    /// <summary>
    /// Rebuilds the effect rows from scratch, one per category in the selection. Each shows 50
    /// times the category's summed value as a percent: green above zero, red below, and -% when the
    /// values cancel. Example: two fruits of value 1 give 100% in green; values 1 and -1 give -%.
    /// </summary>
    public void UpdateEffectInfo()
    {
        foreach (UI_FruitSkewerEffectInfo effectInfo in effectInfoList.Values)
        {
            Destroy(effectInfo.gameObject);
        }
        effectInfoList.Clear();

        Dictionary<string, int> valuePair = new Dictionary<string, int>();

        foreach (FruitData fruitData in selectedFruitDataPairList.Keys)
        {
            string category = fruitData.category;
            int value = fruitData.value;

            if (!valuePair.ContainsKey(category))
            {
                valuePair.Add(category, 0);

                UI_FruitSkewerEffectInfo effectInfo = Instantiate(effectInfoPrefab, effectInfoContainer);
                effectInfo.SetCategoryIcon(category);
                effectInfoList.Add(category, effectInfo);
            }

            valuePair[category] += value;
        }

        foreach (KeyValuePair<string, UI_FruitSkewerEffectInfo> kvp in effectInfoList)
        {
            if (valuePair.ContainsKey(kvp.Key))
            {
                if (valuePair[kvp.Key] != 0)
                {
                    string color = valuePair[kvp.Key] > 0 ? "green" : "red";
                    kvp.Value.SetEffectText($"<color={color}>{50 * valuePair[kvp.Key]}%</color>");
                }
                else
                {
                    kvp.Value.SetEffectText($"-%");
                }
            }
            else
            {
                kvp.Value.SetEffectText($"ERROR!!");
            }
        }


        // The sapphire message shows when at least one positive fruit belongs to a sapphire bonus
        // category.
        bool isSapphireBonusActivated = false;
        foreach (FruitData fruitData in selectedFruitDataPairList.Keys)
        {
            if (playerSpawner.sapphireBonusCategoryList.Contains(fruitData.category) && fruitData.value > 0)
            {
                isSapphireBonusActivated = true;
                break;
            }
        }

        sapphireBonusEnabledMessageText.gameObject.SetActive(isSapphireBonusActivated);
        if (isSapphireBonusActivated)
        {
            sapphireBonusEnabledMessageText.text = Loc.Convert(sapphireBonusEnabledMessage.ToString(), "VAL", playerSpawner.sapphireBonusValue.ToString(), true);
        }
    }

    /// <summary>
    /// Turns the bonus on if a slot is free. The sound plays before the check, so it also plays
    /// when the cap message is shown instead.
    /// </summary>
    public void AdaptiveItemDropBonusActivate()
    {
        if (addFruitSound)
        {
            addFruitSound.Play();
        }

        int curSelectedFruitCount = selectedFruitDataPairList.Count;

        if (curSelectedFruitCount >= maxSelectedFruitCount)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(maxSelectedFruitCountMessage.ToString(), 3f, false);
            return;
        }

        adaptiveItemDropBonusSelected = true;
        adaptiveItemDropBonusSelectLimitMessageObj.SetActive(true);
        adaptiveItemDropBonusOnButton.interactable = false;
        adaptiveItemDropBonusOffButton.interactable = true;
        adaptiveItemDropBonusEnabledMessageObj.SetActive(true);
        adaptiveItemDropBonusSelectedButtonObj.SetActive(true);
        // Places the bonus button last among its siblings.
        adaptiveItemDropBonusSelectedButtonObj.transform.SetAsLastSibling();

        // Counts the bonus itself: with four fruits and a cap of 5, 4 + 1 reaches the cap and
        // every category shows its limit message.
        if(curSelectedFruitCount + 1 >= maxSelectedFruitCount)
        {
            foreach (KeyValuePair<string, UI_FruitSkewerCategoryIcon> kvp in fruitIconList)
            {
                kvp.Value.SetLimitMessageBox(true);
            }
        }

        RefreshCategoryButtonLockState();
    }

    /// <summary>
    /// Turns the bonus off and frees its slot, so categories below both caps lose their limit
    /// message.
    /// </summary>
    public void AdaptiveItemDropBonusDeactivate()
    {
        if (removeFruitSound)
        {
            removeFruitSound.Play();
        }

        adaptiveItemDropBonusSelected = false;
        adaptiveItemDropBonusSelectLimitMessageObj.SetActive(false);
        adaptiveItemDropBonusOnButton.interactable = true;
        adaptiveItemDropBonusOffButton.interactable = false;
        adaptiveItemDropBonusEnabledMessageObj.SetActive(false);
        adaptiveItemDropBonusSelectedButtonObj.SetActive(false);

        if (selectedFruitDataPairList.Count < maxSelectedFruitCount)
        {
            foreach (KeyValuePair<string, UI_FruitSkewerCategoryIcon> kvp in fruitIconList)
            {
                if (categorySelectedCount[kvp.Key] < maxSelectedFruitCountByCategory)
                {
                    kvp.Value.SetLimitMessageBox(false);
                }
            }
        }

        RefreshCategoryButtonLockState();
    }

    /// <summary>
    /// Recomputes, per category, the positive and negative fruit counts and the summed value,
    /// passes the counts to each icon, then sets its lock.
    /// </summary>
    public void RefreshCategoryButtonLockState()
    {
        Dictionary<string, int> valuePair = new Dictionary<string, int>();
        Dictionary<string, int> plusSelectCountPair = new Dictionary<string, int>();
        Dictionary<string, int> minusSelectCountPair = new Dictionary<string, int>();

        foreach (FruitData fruitData in selectedFruitDataPairList.Keys)
        {
            string category = fruitData.category;
            int value = fruitData.value;

            if (!valuePair.ContainsKey(category))
            {
                plusSelectCountPair.Add(category, 0);
                minusSelectCountPair.Add(category, 0);
                valuePair.Add(category, 0);
            }

            valuePair[category] += value;

            if (value > 0)
            {
                plusSelectCountPair[category]++;
            }
            else
            {
                minusSelectCountPair[category]++;
            }
        }

        int curSelectedFruitCount = selectedFruitDataPairList.Count;
        if (adaptiveItemDropBonusSelected)
        {
            curSelectedFruitCount += 1;
        }

        foreach (KeyValuePair<string, UI_FruitSkewerCategoryIcon> categoryIconKvp in fruitIconList)
        {
            if (valuePair.ContainsKey(categoryIconKvp.Key))
            {
                categoryIconKvp.Value.SetSelectedCount(plusSelectCountPair[categoryIconKvp.Key], minusSelectCountPair[categoryIconKvp.Key]);
            }
            else
            {
                categoryIconKvp.Value.SetSelectedCount(0, 0);
            }

            // When all slots are taken, categories with no fruit lock with 0 and ones whose values
            // cancel stay unlocked. Others lock with the sign of their sum. Example: a category
            // holding 1 and 1 sums to 2 and gets LockButton(1).
            if (maxSelectedFruitCount == curSelectedFruitCount)
            {
                if (categorySelectedCount[categoryIconKvp.Key] == 0)
                {
                    categoryIconKvp.Value.LockButton(0);
                }
                else if (valuePair[categoryIconKvp.Key] == 0)
                {
                    categoryIconKvp.Value.UnlockButton();
                }
                else if (valuePair[categoryIconKvp.Key] > 0)
                {
                    categoryIconKvp.Value.LockButton(1);
                }
                else
                {
                    categoryIconKvp.Value.LockButton(-1);
                }
            }
                    else if (maxSelectedFruitCountByCategory == categorySelectedCount[categoryIconKvp.Key])
                    {
                        // A category at its own cap, with slots left overall, is handled the same
                        // way by its sum; categories below both caps are unlocked.
                        if (valuePair[categoryIconKvp.Key] == 0)
                        {
                            categoryIconKvp.Value.UnlockButton();
                        }
                        else if (valuePair[categoryIconKvp.Key] > 0)
                        {
                            categoryIconKvp.Value.LockButton(1);
                        }
                        else
                        {
                            categoryIconKvp.Value.LockButton(-1);
                        }
                    }
                    else
                    {
                        categoryIconKvp.Value.UnlockButton();
                    }
                }
            }
    }
