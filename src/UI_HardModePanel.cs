/*
 * Runs the hard-mode setup panel. Awake creates one icon per active shard under its type's column
 * and one row per reward. Clicking an icon selects its shard for the tooltip, and the previous and
 * next tab actions change that shard's saved level. OnOpened rebuilds reward states from the
 * received-reward save string, then the clear-reward summary and the stage gauge; closing sends
 * the activation to the server and saves. Update animates the reward list height, keeps the
 * collapsed list scrolled to the reached reward and blinks the scroll hints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_HardModePanel : UIBase, IUIPlayerSettable
{
  [Header("Hard Mode")]
  public Transform demonShardContent;
  public Transform worldShardContent;

  public Transform planShardContent;
  public UI_HardModeShardIcon shardIconPrefab;

  /// <summary>
  /// Null while nothing is selected. It is set by icon clicks and cleared on open and close, and it
  /// gates both the tooltip and tab-driven level changes.
  /// </summary>
  private HardModeShardEntity currentSelectedShard = null;
  /// <summary>
  /// Keyed by shard entity so that a level change refreshes only that shard's icon.
  /// </summary>
  Dictionary<HardModeShardEntity, UI_HardModeShardIcon> shardIcons = new Dictionary<HardModeShardEntity, UI_HardModeShardIcon>();

  [Header("Indicator")]
  public Image demonContentIndicator;
  public Image worldContentIndicator;
  public Image planContentIndicator;

  public ScrollRect demonScrollRect;
  public ScrollRect worldScrollRect;
  public ScrollRect planScrollRect;

  private RectTransform demonContentIndicatorRect;
  private RectTransform worldContentIndicatorRect;
  private RectTransform planContentIndicatorRect;

  // 깜빡임 및 부양 효과 설정
  public float blinkSpeed = 2f;               // 깜빡이는 속도
  public float floatDistance = 5f;            // 부양하는 높이 (픽셀 단위)
  private float blinkTime = 0f;               // 애니메이션을 위한 시간

  [Header("Tooltip")]
  public GameObject tooltip;
  public TextMeshProUGUI shardNameText;
  public TextMeshProUGUI shardTypeText;
  public TextMeshProUGUI shardDescriptionText;
  public LocalizedString shardTypeString_Demon = new LocalizedString("");
  public LocalizedString shardTypeString_World = new LocalizedString("");
  public LocalizedString shardTypeString_Plan = new LocalizedString("");
  public LocalizedString shardLevelString = new LocalizedString("");
  public TextMeshProUGUI shardLevelText;
  public GameObject[] shardLevelIcons;

  [Header("HardMode Stage Info")]
  public Image stageValueFillImage;
  public Image nextRewardImage;
  public TextMeshProUGUI stageValueText;
  public TextMeshProUGUI needMoreStepText;
  public TextMeshProUGUI nextRewardText;
  public LocalizedString needMoreStepString = new LocalizedString("");
  public LocalizedString nextRewardOverString = new LocalizedString("");
  public TextMeshProUGUI nextRewardOverText;
  PlayerAvatar targetPlayer;

  [Header("Stage Wrapper")]
  public GameObject completeStageWrapper;
  public GameObject stageWrapper;

  [Header("Reward List")]
  public RectTransform rewardListPanel;
  private LayoutElement rewardListPanelElement;
  public Transform rewardListContent;
  public ScrollRect rewardListScrollRect;
  public UI_HardModeRewardListIcon rewardListIconPrefab;
  /// <summary>
  /// Keyed by reward guid, which OnOpened uses to find each row. A duplicate guid makes Awake's Add
  /// throw.
  /// </summary>
  private Dictionary<string, UI_HardModeRewardListIcon> rewardListIcons = new Dictionary<string, UI_HardModeRewardListIcon>();
  public float rewardPanelAnimationDuration = 0.2f;
  /// <summary>
  /// Height currently applied to the reward list panel, eased toward the layout's min or preferred
  /// height.
  /// </summary>
  private float rewardPanelCurrentHeight = 0;
  /// <summary>
  /// Stage of the lowest reward not yet received, or of the last reward once all are received; the
  /// gauge and the list focus measure against it.
  /// </summary>
  private int limitStage = 0;
  private bool isRewardListOpen = false;
  /// <summary>
  /// Index of the last reward in the list whose stage the try stage reaches, or -1 if none; it sets
  /// where the collapsed list is scrolled.
  /// </summary>
  private int rewardListForcusTargetIndex = -1;
  public LocalizedString passivePointText = new LocalizedString("");

  [Header("Clear Reward Text")]
  public TextMeshProUGUI clearRewardText;

  //튜토리얼 리퀘스트
  private bool isTutorialPopupOpen = false;

  public void Connect(GameObject playerObject)
  {
    targetPlayer = playerObject.GetComponent<PlayerAvatar>();
  }

  public void Disconnect()
  {
    targetPlayer = null;
  }

  protected override void Awake()
  {
    base.Awake();

    rewardListPanelElement = rewardListPanel.GetComponent<LayoutElement>();
    rewardPanelCurrentHeight = rewardListPanelElement.minHeight;

    demonContentIndicator.gameObject.SetActive(false);
    worldContentIndicator.gameObject.SetActive(false);
    planContentIndicator.gameObject.SetActive(false);

    demonContentIndicatorRect = demonContentIndicator.GetComponent<RectTransform>();
    worldContentIndicatorRect = worldContentIndicator.GetComponent<RectTransform>();
    planContentIndicatorRect = planContentIndicator.GetComponent<RectTransform>();

    // Inactive shards get no icon, so they cannot be selected or levelled from this panel.
    foreach (var info in HardModeDatebase.GetAll())
    {
      if (info.isActive == false)
      {
        continue;
      }

      UI_HardModeShardIcon icon = null;

      if (info.shardType == EHardModeShardType.Demon)
      {
        icon = Instantiate(shardIconPrefab, demonShardContent);
      }
      else if (info.shardType == EHardModeShardType.World)
      {
        icon = Instantiate(shardIconPrefab, worldShardContent);
      }
      else if (info.shardType == EHardModeShardType.Plan)
      {
        icon = Instantiate(shardIconPrefab, planShardContent);
      }

      // Hands OnShardClick to the icon as its callback for selecting this shard.
      icon.GetComponent<UI_HardModeShardIcon>().Set(info, OnShardClick, this);

      shardIcons.Add(info, icon);
    }

    foreach (var info in HardModeDatebase.FindAllReward())
    {
      var rewardIcon = Instantiate(rewardListIconPrefab, rewardListContent);
      rewardIcon.SetRewardEntity(info);

      rewardListIcons.Add(info.guid, rewardIcon);
    }
  }

  public void ChangeShardLevel(int axis)
  {
    // Levels are saved under "HardModeShard_<shardKey>_Level" and default to 0. A step that would
    // leave 0..shardMaxLevel is ignored: with max 3 at level 3, +1 gives 4 and nothing is saved or
    // refreshed. Update only calls this while a shard is selected.
    int level = SaveManager.Current.GetInt("HardModeShard_" + currentSelectedShard.shardKey + "_Level", 0);
    level += axis;
    if (level >= 0 && level <= currentSelectedShard.shardMaxLevel)
    {
      SaveManager.Current.SetInt("HardModeShard_" + currentSelectedShard.shardKey + "_Level", level);

      shardIcons[currentSelectedShard].UpdateDisplayLevel();
      UpdateTooltip();

      UpdateHardModeStage();
    }
  }

  private void Update()
  {
    if (!IsOpened)
    {
      return;
    }

    //보상 리스트 블랍 애니메이션
    if (rewardListPanel != null)
    {
      float targetHeight = isRewardListOpen? rewardListPanelElement.preferredHeight : rewardListPanelElement.minHeight;
      // Speed comes from the remaining distance every frame, so each frame covers
      // deltaTime/duration of what is left. With 0.2 s and 0.016 s frames that is about 8% per
      // frame, an ease-out that slows near the target.
      float speed = Mathf.Abs(targetHeight - rewardPanelCurrentHeight) / rewardPanelAnimationDuration;
      rewardPanelCurrentHeight = Mathf.MoveTowards(rewardPanelCurrentHeight, targetHeight, speed * Time.deltaTime);

      Vector2 size = rewardListPanel.sizeDelta;
      size.y  = rewardPanelCurrentHeight;
      rewardListPanel.sizeDelta = size;

      if (isRewardListOpen == false)
      {
        if (rewardListForcusTargetIndex > -1)
        {
          // The collapsed list scrolls to the focused row at 22 plus 23 per row; for example,
          // index 3 puts the content at y = 91.
          int itemHeight = 22 + 23 * rewardListForcusTargetIndex;
          rewardListScrollRect.content.anchoredPosition = new Vector2(0, itemHeight);
        }
        else
        {
          // With no reached reward, the collapsed list shows its top.
          rewardListScrollRect.verticalNormalizedPosition = 1f;
        }
      }
    }

    if (isTutorialPopupOpen)
    {
      // Deferred to the first Update after opening, and the flag is cleared so the popup opens
      // only once.
      UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenHardModeTutorialPopup();
      isTutorialPopupOpen = false;
    }

    if (currentSelectedShard != null && UIInputModule.current)
    {
      if (UIInputModule.current.prevTabUIAction.action.WasPressedThisFrame())
      {
        ChangeShardLevel(-1);
      }

      if (UIInputModule.current.nextTabUIAction.action.WasPressedThisFrame())
      {
        ChangeShardLevel(1);
      }
    }

    UpdateAllContentIndicators();
  }

  public override void OnOpened()
  {
    // Chosen before base.OnOpened runs; with no active shards there is no default selectable.
    if (shardIcons.Count > 0)
      defaultSelectable = shardIcons.Values.First().gameObject;
    else
      defaultSelectable = null;

    base.OnOpened();

    if (SaveManager.Current.GetBool("HardModePanel_FirstOpen", true))
    {
      SaveManager.Current.SetBool("HardModePanel_FirstOpen", false);
      isTutorialPopupOpen = true;
    }

    demonScrollRect.verticalNormalizedPosition = 1f;
    worldScrollRect.verticalNormalizedPosition = 1f;
    planScrollRect.verticalNormalizedPosition = 1f;

    // Received rewards are stored as one comma-separated string of guids; an empty string means
    // none have been received.
    var hardModeData = SaveManager.Current.GetString("HardModeReceivedReward", "");
    List<string> hardModeDataArray;
    if (!string.IsNullOrEmpty(hardModeData))
      hardModeDataArray = hardModeData.Split(',').ToList();
    else
      hardModeDataArray = new List<string>();

    var rewardList = HardModeDatebase.FindAllReward();
    var rewardStatusFlags = new bool[rewardList.Count];

    var isCompletedHardMode = true;
    // Walks the rewards from last to first, and each unreceived reward lowers limitStage to its
    // stage. With stages 5, 10 and 15 and only the first received, limitStage ends at 10. With all
    // received it stays 15, and the complete wrapper shows.
    limitStage = rewardList[rewardList.Count - 1].stage;
    for (int i = rewardList.Count - 1; i >= 0; --i)
    {   
      var reward = rewardList[i];

      if (hardModeDataArray.Contains(reward.guid))
      {
        rewardStatusFlags[i] = true;
      }
      else
      {
        limitStage = Mathf.Min(reward.stage, limitStage);
        isCompletedHardMode = false;
      }
    }

    completeStageWrapper.SetActive(isCompletedHardMode);
    stageWrapper.SetActive(isCompletedHardMode == false);

    for (int i = 0; i < rewardList.Count; ++i)
    {
      var reward = rewardList[i];
      rewardListIcons[reward.guid].SetRewardEntity(reward);
      rewardListIcons[reward.guid].SetRewardState(rewardStatusFlags[i], limitStage);
    }

    isRewardListOpen = false;
    // Every opening starts with the reward list collapsed at its min height, with no animation.
    rewardPanelCurrentHeight = rewardListPanelElement.minHeight;
    Vector2 initSize = rewardListPanel.sizeDelta;
    initSize.y = rewardPanelCurrentHeight;
    rewardListPanel.sizeDelta = initSize;

    {
      // Summarizes received rewards only. Passive points are summed. Status rewards are written as
      // "name/amount" and merged per name by adding the amounts, so "X/5" and "X/3" give one X
      // entry of 8.
      if (rewardList.Count > 0)
      {
        var passivePoint = 0;
        var statusDict = new Dictionary<string, StatusInstance>();
        foreach (var reward in rewardList)
        {
          if (hardModeDataArray.Contains(reward.guid) == false)
          {
            continue;
          }

          switch (reward.rewardType)
          {
            case EHardModeRewardType.PassivePoint:
              passivePoint += reward.rewardPassivePoint;
              break;
            case EHardModeRewardType.StatueInstance:
              {
                var splitedStr = reward.status.Split('/');
                if (!int.TryParse(splitedStr[1], out int value))
                {
                  //출력포멧이 다를경우
                  return;
                }

                if (!statusDict.TryGetValue(splitedStr[0], out StatusInstance status))
                  statusDict[splitedStr[0]] = StatusDatabase.CreateStatusEntity(splitedStr[0], value);
                else
                  status.SetValue(status.Value + value);
              }
              break;
            default:
              break;
          }
        }

        StringBuilder rewardTextBuilder = new StringBuilder();

        if (passivePoint > 0)
        {
          rewardTextBuilder.AppendLine(passivePointText.ToString().Convert("POINT", passivePoint.ToString()));
        }

        foreach (var status in statusDict.Values)
        {
          rewardTextBuilder.AppendLine(status.ToString(true));
        }

        clearRewardText.text = rewardTextBuilder.ToString().Trim();
      }
      else
      {
        clearRewardText.text = "";
      }
    }

    // Opening clears any selection, so the tooltip starts hidden, and every icon redraws its saved
    // level.
    currentSelectedShard = null;
    foreach (var icon in shardIcons.Values)
    {
      icon.UpdateDisplayLevel();
    }
    UpdateTooltip();

    UpdateHardModeStage();
  }

  public override void OnClosed()
  {
    base.OnClosed();

    currentSelectedShard = null;
    // The hard-mode activation for the current race id is sent only when the panel closes, and
    // then the save is written.
    HardModeManager.Instance.ActivateHardModeOnServer(DungeonManager.Instance.raceId);
    SaveManager.Save();
  }

  void OnShardClick(HardModeShardEntity shard)
  {
    currentSelectedShard = shard;
    UpdateTooltip();
    // Selecting a shard also collapses the reward list.
    isRewardListOpen = false;
  }

  public void UpdateHardModeStage()
  {
    int tryStage = HardModeManager.Instance.GetTryStage();
    // The fill is tryStage divided by limitStage, so try 6 against limit 10 fills 0.6. Image
    // clamps values past the limit to 1.
    stageValueFillImage.fillAmount = (float)tryStage / (float)limitStage;

    // There are three states. Below the limit, the gauge shows how many stages remain, so limit 10
    // with try 7 shows 3. At the limit it shows the next reward in yellow. Above it everything
    // turns red and the overshoot is shown, so try 12 shows 2.
    if (tryStage >= limitStage)
    {
      if (tryStage > limitStage)
      {
        stageValueText.color = Color.red;
        nextRewardText.color = Color.red;
        nextRewardOverText.gameObject.SetActive(true);
        nextRewardOverText.text = nextRewardOverString.ToString().Convert("LEVEL", (tryStage - limitStage).ToString());
      }
      else
      {
        stageValueText.color = Color.white;
        nextRewardText.color = Color.yellow;
        nextRewardOverText.gameObject.SetActive(false);
      }

      needMoreStepText.gameObject.SetActive(false);
      nextRewardText.gameObject.SetActive(true);
    }
    else
    {
      stageValueText.color = Color.white;
      needMoreStepText.gameObject.SetActive(true);
      nextRewardText.gameObject.SetActive(false);
      nextRewardOverText.gameObject.SetActive(false);
      needMoreStepText.text = needMoreStepString.ToString().Convert("LEVEL", (limitStage - tryStage).ToString());
    }

    stageValueText.text = tryStage.ToString();

    // While the list is collapsed, the focus is found by searching from the end for the last
    // reward up to limitStage whose stage is at most tryStage. With stages 5 and 10 and try 7, the
    // focus is index 0.
    if (isRewardListOpen == false)
    {
      var list = HardModeDatebase.FindRewardUntilStage(limitStage);
      rewardListForcusTargetIndex = -1;
      for (int i = list.Count - 1; i >= 0; --i)
      {
        var reward = list[i];
        if (reward.stage <= tryStage)
        {
          rewardListForcusTargetIndex = i;
          break;
        }
      }
    }
  }

  public void UpdateTooltip()
  {
    // 선택된 샤드가 없으면 비활성화
    if (currentSelectedShard == null)
    {
      tooltip.SetActive(false);
      return;
    }

    tooltip.SetActive(true);

    shardNameText.text = currentSelectedShard.aName.ToString();

    switch (currentSelectedShard.shardType)
    {
      case EHardModeShardType.Demon:
        {
          shardTypeText.text = shardTypeString_Demon.ToString();
        }
        break;
      case EHardModeShardType.World:
        {
          shardTypeText.text = shardTypeString_World.ToString();
        }
        break;
      case EHardModeShardType.Plan:
        {
          shardTypeText.text = shardTypeString_Plan.ToString();
        }
        break;
    }


    // For WEAKBOSSTABLET the per-level value picks a rarity name, with 2 giving Common and any
    // other value Uncommon. Other shards show effectPerLevel for the current level. Both cases
    // show "-" at level 0.
    var level = SaveManager.Current.GetInt("HardModeShard_" + currentSelectedShard.shardKey + "_Level", 0);

    string desc = "";
    if (currentSelectedShard.shardKey == "WEAKBOSSTABLET")
    {
      int t = level - 1;
      if (t < 0) t = 0;
      if (currentSelectedShard.effectPerLevel[t] == 2)
      {
        desc = currentSelectedShard.aDescription.ToString().Convert("EFFECT", level == 0 ? "-" : $"<color=yellow>{ItemDatabase.GetItemRarityName(EItemRarity.Common)}</color>");
      }
      else
      {
        desc = currentSelectedShard.aDescription.ToString().Convert("EFFECT", level == 0 ? "-" : $"<color=yellow>{ItemDatabase.GetItemRarityName(EItemRarity.Uncommon)}</color>");
      }
    }
    else
    {
      desc = currentSelectedShard.aDescription.ToString().Convert("EFFECT", level == 0 ? "-" : $"<color=yellow>{currentSelectedShard.effectPerLevel[level - 1]}</color>");
    }

    shardDescriptionText.text = KeywordDatabase.Convert(desc.Trim(), false, true);

    foreach (var go in shardLevelIcons)
    {
      go.SetActive(false);
    }

    // Only the first shardMaxLevel icons are shown, and child 0 is lit for levels already reached.
    // STEP sums stepIncreasePerLevel over those levels, so level 2 with increases 1, 2 and 3 gives
    // 3.
    var step = 0;
    for (int i = 0; i < currentSelectedShard.shardMaxLevel; ++i)
    {
      shardLevelIcons[i].SetActive(i < currentSelectedShard.shardMaxLevel);
      if (i < level)
      {
        shardLevelIcons[i].transform.GetChild(0).gameObject.SetActive(true);
        step += currentSelectedShard.stepIncreasePerLevel[i];
      }
      else
      {
        shardLevelIcons[i].transform.GetChild(0).gameObject.SetActive(false);
      }
    }

    Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
    {
      new Loc.KeywordValue("COUNT", level.ToString()),
      new Loc.KeywordValue("STEP", step.ToString())
    };

    shardLevelText.text = shardLevelString.ToString().Convert(keywordValues);
  }

  private void UpdateAllContentIndicators()
  {
    blinkTime += Time.deltaTime * blinkSpeed;
    // Alpha and offset share one sine phase, so the indicator is brightest at the top of its
    // float.
    float blinkAlpha = (Mathf.Sin(blinkTime) + 1) * 0.5f; // 0 ~ 1 사이의 값

    // 부양 애니메이션 계산
    float floatOffset = Mathf.Sin(blinkTime) * floatDistance; // Sin 함수를 사용해 -floatDistance ~ +floatDistance 사이로 움직임

    UpdateIndicator(demonScrollRect, EHardModeShardType.Demon, blinkAlpha, floatOffset);
    UpdateIndicator(worldScrollRect, EHardModeShardType.World, blinkAlpha, floatOffset);
    UpdateIndicator(planScrollRect, EHardModeShardType.Plan, blinkAlpha, floatOffset);
  }

  private void UpdateIndicator(ScrollRect scrollRect, EHardModeShardType shardType, float alpha, float yOffset)
  {
    if (!scrollRect)
      return;

    float contentHeight = scrollRect.content.rect.height;
    float viewportHeight = scrollRect.viewport.rect.height;
    float normalizedScrollPosition = scrollRect.verticalNormalizedPosition;

    // The hint shows only when the content is taller than the viewport and the view is still near
    // the top, above 0.95 where 1 is the top.
    bool canScrollDown = contentHeight > viewportHeight && normalizedScrollPosition > 0.95f;

    Image targetIndicator = null;
    RectTransform targetIndicatorRect = null;

    switch(shardType)
    {
      case EHardModeShardType.Demon:
        targetIndicator = demonContentIndicator;
        targetIndicatorRect = demonContentIndicatorRect;
        break;
      case EHardModeShardType.World:
        targetIndicator = worldContentIndicator;
        targetIndicatorRect = worldContentIndicatorRect;
        break;
      case EHardModeShardType.Plan:
        targetIndicator = planContentIndicator;
        targetIndicatorRect = planContentIndicatorRect;
        break;
    }

    targetIndicator.gameObject.SetActive(canScrollDown);

    if (canScrollDown)
    {
      Color indicatorColor = targetIndicator.color;
      indicatorColor.a = alpha;
      targetIndicator.color = indicatorColor;

      Vector3 localPos = targetIndicatorRect.localPosition;
      localPos.y = yOffset;
      targetIndicatorRect.localPosition = localPos;
    }
  }

  public void OpenHardModeRewardList()
  {
    // Toggles the list. Collapsing recomputes the focus index so that Update scrolls back to it.
    isRewardListOpen = !isRewardListOpen;
    if( isRewardListOpen == false)
    {
      UpdateHardModeStage();
    }
  }
}
