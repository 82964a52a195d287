/*
 * Shows a scrollable world map of the dungeon's stages and lets the local player pick the next
 * floor. OnOpened builds one area per stage through AddStage, stacks the areas with AlignContents,
 * then draws lines between visited floors. It then enables the floors the player can move to and
 * scrolls the map to focus one of them. Update scrolls with the right stick, fades the stage label
 * and background paper, and requests a close while the player is in battle. Close only raises
 * requestClose, which the mask animator's IDLE to CLOSE transition reads; base.Close is reached
 * only through CloseAnimation, and OnClosed destroys everything that was built.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UI_NewWorldMapPanel : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Stage areas by stage name.
    /// </summary>
    Dictionary<string, RectTransform> stageAreas = new Dictionary<string, RectTransform>();
    /// <summary>
    /// Keyed by an area's RectTransform and filled only for stages that have a world map background
    /// sprite. OnOpened clears it; ClearAll does not.
    /// </summary>
    Dictionary<RectTransform, Sprite> stageBackgroundImages = new Dictionary<RectTransform, Sprite>();
    /// <summary>
    /// Localized display names keyed by area; Update shows the name of whichever area overlaps the
    /// center marker.
    /// </summary>
    Dictionary<RectTransform, LocalizedString> stageNames = new Dictionary<RectTransform, LocalizedString>();
    /// <summary>
    /// Keyed by floor guid. Normal stages add every non-hidden floor; town stages add only their
    /// first and last floor nodes.
    /// </summary>
    Dictionary<string, UI_WorldMapStageElement> floorElements = new Dictionary<string, UI_WorldMapStageElement>();
    /// <summary>
    /// Keyed by floor guid of a town stage's middle nodes. It collects events from every town stage
    /// added, not only the current one.
    /// </summary>
    Dictionary<string, UI_NewWorldMapStageBoardEvent> boardEventElements = new Dictionary<string, UI_NewWorldMapStageBoardEvent>();
    /// <summary>
    /// Keyed by the stage string passed to AddStage; holds a town's first floor element, where the
    /// player marker goes when the player is on a board event floor.
    /// </summary>
    Dictionary<string, UI_WorldMapStageElement> questBoardHeadFloorElements = new Dictionary<string, UI_WorldMapStageElement>();
    Dictionary<string, UI_WorldMapStageElement> questBoardBossFloorElements = new Dictionary<string, UI_WorldMapStageElement>();
    /// <summary>
    /// Lines created in OnOpened; ClearAll destroys them.
    /// </summary>
    List<RectTransform> floorLines = new List<RectTransform>();
    /// <summary>
    /// Keyed by network id; this class only looks up and removes entries.
    /// </summary>
    Dictionary<uint, MultiplayerMouseCursor> playerMouseCursors = new Dictionary<uint, MultiplayerMouseCursor>();

    [Header("Sound")]
    public StudioEventEmitter[] moveSoundEvents = new StudioEventEmitter[0];

    public RectTransform tooltipParent, center;
    /// <summary>
    /// When true, OnOpened makes every floor interactable; OnClosed resets it.
    /// </summary>
    public bool openedForCheating;
    [Header("Stage Area")]
    public CanvasGroup label;
    public TMPro.TextMeshProUGUI labelText;
    public Image bgPaper;
    public UI_NewWorldMapStageBoard boardObject;
    public ScrollRect scrollRect;
    [Header("Content")]
    public RectTransform bgContent;
    [Header("Line")]
    public RectTransform worldMapLinePrefab;
    public RectTransform worldMapChoiceLinePrefab;
    [Header("Player")]
    public RectTransform player;
    PlayerAvatar playerAvatar;
    PlayerLocalDataStorage cursorStorage;
    public RectTransform hostCursor;
    public Animator2D_Basic hostCursorAnimator;
    public RectTransform cursorPool;
    public MultiplayerMouseCursor playerMouseCursorPrefab;

    /// <summary>
    /// Reset in each OnOpened so the move sound plays at most once per opening.
    /// </summary>
    bool moveSoundPlayed;
    /// <summary>
    /// Index into moveSoundEvents; a negative value plays nothing.
    /// </summary>
    int targetMoveSound;
    [Header("Message")]
    public LocalizedString cantMoveIsInBattleString = new LocalizedString("SystemMessage_CantMove_IsInBattle");

    public StudioEventEmitter floorClickSoundEvent;


    [Header("Mask Animation")]
    public Animator2D_Basic maskAnimator;
    [Header("Right Stick Scroll")]
    public float rightStickScrollMultiplier = 100f, rightStickScrollAcceleration = 2.5f;    // 오른쪽 스틱 스크롤 속도
    /// <summary>
    /// Eases toward the stick's vertical value instead of jumping to it.
    /// </summary>
    float rightStickScrollSpeed = 0f;

    #region IUIPlayerSettable
    /// <summary>
    /// Lets a Close call take effect through the mask animator: it leaves IDLE for CLOSE as soon as
    /// requestClose is true.
    /// </summary>
    void Start()
    {
        var createdTransitions = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "CLOSE", new FSMTransitionCriteria(() => requestClose), true)
        };
        maskAnimator.SetTransition(createdTransitions);
    }

    private void Update()
    {
        if (UIInputModule.current)
        {
            // 오른쪽 스틱 스크롤
            Vector2 scroll = UIInputModule.current.rightStickScrollAction.action.ReadValue<Vector2>();
            // Speed changes by at most acceleration × deltaTime per frame; with 2.5 the speed goes
            // from 0 to a full 1.0 in 0.4 seconds.
            rightStickScrollSpeed = Mathf.MoveTowards(rightStickScrollSpeed, scroll.y, Time.deltaTime * rightStickScrollAcceleration);

            // A positive stick value lowers the content's y. At speed 1 with multiplier 100 it
            // moves 100 units per second; x is forced to 0 each frame.
            bgContent.anchoredPosition = new Vector2(0, bgContent.anchoredPosition.y - rightStickScrollSpeed * rightStickScrollMultiplier * Time.deltaTime);
        }

        // playerAvatar is dereferenced here without a check, so Connect must run before the panel
        // updates. In battle it shows the message for 2.5 seconds, requests a close and skips the
        // rest of the frame.
        if (playerAvatar.IsInBattle)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantMoveIsInBattleString.ToString(), 2.5f);
            Close();
            return;
        }

        // Plays only once this panel is in the control stack; the index is read with the Clamp
        // access type.
        if (UIManager.Instance.CurrentControlStack.Contains(this) && !moveSoundPlayed)
        {
            if (targetMoveSound >= 0)
            {
                StudioEventEmitter sound = moveSoundEvents.SafeRandomAccess(targetMoveSound, ArrayExtensions.ERandomAccessType.Clamp);
                if (sound)
                {
                    sound.Play();
                }
            }
            // Set even when the index is negative, so no sound is tried again until the next
            // OnOpened.
            moveSoundPlayed = true;
        }

        bool showLabel = false;
        bool showBGPaper = false;
        // If several areas overlap the center, the last one enumerated sets both the sprite and
        // the label text.
        foreach (var v in stageAreas)
        {
            if (v.Value.Overlaps(center))
            {
                if (stageBackgroundImages.TryGetValue(v.Value, out Sprite image))
                {
                    showBGPaper = true;
                    bgPaper.sprite = image;
                }
                if (stageNames.TryGetValue(v.Value, out var stageName))
                {
                    labelText.text = stageName.ToString();
                    showLabel = true;
                }
            }
        }

        // The label fades at 2 per second, so going from hidden to fully shown takes 0.5 seconds.
        float alpha = label.alpha;
        if (showLabel)
        {
            alpha += Time.deltaTime * 2.0f;
            if (alpha > 1.0f)
            {
                alpha = 1.0f;
            }
        }
        else
        {
            alpha -= Time.deltaTime * 2.0f;
            if (alpha < 0)
            {
                alpha = 0f;
            }
        }
        label.alpha = alpha;

        Color bgColor = bgPaper.color;
        if (showBGPaper)
        {
            bgColor.a += Time.deltaTime * 2.0f;
            if (bgColor.a > 1.0f)
            {
                bgColor.a = 1.0f;
            }
        }
        else
        {
            // The paper fades out faster than it fades in: at 7 per second it goes from full to
            // clear in about 0.14 seconds.
            bgColor.a -= Time.deltaTime * 7.0f;
            if (bgColor.a < 0)
            {
                bgColor.a = 0f;
            }
        }
        bgPaper.color = bgColor;

        // C#'s % keeps the sign of the dividend: a content y of 1000 gives 280 and a content y of
        // -400 gives -40. The paper therefore stays within one 360-unit step of the scroll.
        bgPaper.rectTransform.anchoredPosition = new Vector2(0, bgContent.anchoredPosition.y % -360);
    }

    /// <summary>
    /// Caches the player's components; OnOpened, Update and the click handlers all rely on
    /// playerAvatar being set here.
    /// </summary>
    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        cursorStorage = playerObject.GetComponent<PlayerLocalDataStorage>();
    }

    public void Disconnect()
    {
        playerAvatar = null;
        cursorStorage = null;
    }

    /// <summary>
    /// Stored for the next opening's one-time move sound.
    /// </summary>
    public void SetMoveSound(int idx)
    {
        targetMoveSound = idx;
    }
    #endregion

    /// <summary>
    /// Order matters. AddStage sizes each area before AlignContents positions it, and the line and
    /// focus positions add each area's aligned anchoredPosition.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();
        if (cursorStorage)
        {
            cursorStorage.SerCursorLocation((int)DungeonManager.ECursorLocation.WorldMap);
        }

        // 배경 UI 초기화
        stageBackgroundImages.Clear();
        // stageAreas and the element dictionaries are not cleared here. Their Add calls throw on a
        // duplicate key, so the previous contents must have been removed by OnClosed's ClearAll.
        stageNames.Clear();

        // Without this reset the mask animator would move straight to CLOSE after a reopen.
        requestClose = false;

        // 지역 추가
        foreach (var stage in DungeonManager.Instance.sortedStages)
        {
            AddStage(stage);
        }

        // 지역들 정렬
        AlignContents();

        // 이펙트 초기화
        if (maskAnimator)
        {
            maskAnimator.SetEntryState();
        }

        // HUD 지도 숨기기
        UIManager.Instance.GetElement<UI_HUDMapViewer>().HideMinimap();
        UIManager.Instance.GetElement<UI_LevelUpIndicator>().Hide(true);
        UIManager.Instance.GetElement<UI_HardModeIndicator>().Hide(true);

        // 현재 파티의 방문 층 목록 가져옴
        List<FloorData> visitedStages = new List<FloorData>();
        // Travel history entries missing from generatedFloors, and hidden floors, are dropped. For
        // a history A, H, B with H hidden, one line joins A to B.
        for (int i = 0; i < playerAvatar.floorTravelHistory.Count; i++)
        {
            if (DungeonManager.Instance.generatedFloors.TryGetValue(playerAvatar.floorTravelHistory[i], out FloorData stageNode))
            {
                if (!stageNode.isHidden)
                {
                    visitedStages.Add(stageNode);
                }
            }
        }

        // 층 연결 라인 만들기
        if (visitedStages.Count > 1)
        {
            for (int i = 0; i < visitedStages.Count - 1; i++)
            {
                FloorData cur = visitedStages[i], next = visitedStages[i + 1];
                // A pair gets no line if either floor has no element, as with a town's middle
                // floors, which are board events.
                if (floorElements.TryGetValue(cur.guid, out var curElement) && floorElements.TryGetValue(next.guid, out var nextElement))
                {
                    // Converts to bgContent coordinates: element offset plus its area's offset,
                    // then half the element's height lower.
                    Vector2 curPos = curElement.rectTransform.anchoredPosition + stageAreas[cur.stageName].anchoredPosition - new Vector2(0, curElement.rectTransform.sizeDelta.y * 0.5f);
                    Vector2 nextPos = nextElement.rectTransform.anchoredPosition + stageAreas[next.stageName].anchoredPosition - new Vector2(0, nextElement.rectTransform.sizeDelta.y * 0.5f);
                    floorLines.Add(CreateLine(worldMapLinePrefab, bgContent, curPos, nextPos));
                }
            }
        }

        // 현재 층의 정보 가져오기
        foreach (var floor in floorElements)
        {
            floor.Value.UpdateData();
            // Floors start non-interactable unless opened for cheating; the focus step below
            // enables only the allowed ones.
            floor.Value.SetInteractable(openedForCheating);
        }

        // 현재 파티의 위치 표시
        try
        {
            // Any exception in this step is logged, and the rest of OnOpened (sibling order, sound
            // reset, paper size) still runs.
            bool isActiveExistSelectable = false;

            // If the player's netId has no recorded position, no marker is placed and nothing gets
            // focus.
            if (DungeonManager.Instance.eachPlayersPosition.TryGetValue(playerAvatar.netIdentity.netId, out string guid))
            {
                var currentStageNode = default(StageEntity);
                if (DungeonManager.Instance.generatedFloors.TryGetValue(guid, out FloorData data))
                {
                    currentStageNode = DungeonManager.Instance.FindStage(data.stageName);
                }

                // Town stages use the quest board; other stages enable the floors connected to the
                // current one.
                if (currentStageNode && currentStageNode is StageEntity_GrasslandTown grasslandTown)
                {
                    if (floorElements.TryGetValue(guid, out var hostCurrentElement))
                    {
                        // Sets the world position, then shifts it half the element's height down
                        // in anchored space.
                        player.position = hostCurrentElement.transform.position;
                        var temp = player.anchoredPosition;
                        temp -= new Vector2(0, hostCurrentElement.rectTransform.sizeDelta.y * 0.5f);
                        player.anchoredPosition = temp;
                    }
                    else
                    {
                        // Reached when the player stands on a town middle floor, which has no
                        // floor element; the marker goes to the town's first floor.
                        if (questBoardHeadFloorElements.TryGetValue(data.stageName, out var boardHeadElement))
                        {
                            player.position = boardHeadElement.transform.position;
                            var temp = player.anchoredPosition;
                            temp -= new Vector2(0, boardHeadElement.rectTransform.sizeDelta.y * 0.5f);
                            player.anchoredPosition = temp;
                        }
                    }

                    // 게시판 이벤트 수집 초기화
                    bool isFinishedEvents = false;
                    // Counts cleared events over every entry in boardEventElements. For example,
                    // with eventCountToClear 2 and 2 cleared, focus moves to the boss floor.
                    int visitedCount = 0;
                    foreach (var boardEvent in boardEventElements)
                    {
                        if (boardEvent.Value.IsCleared)
                        {
                            visitedCount++;
                        }
                    }
                    if (visitedCount >= grasslandTown.eventCountToClear)
                    {
                        isFinishedEvents = true;
                    }

                    // 게시판 이벤트를 다 클리어 하지 않은 경우
                    if (!isFinishedEvents)
                    {
                        if (!isActiveExistSelectable)
                        {
                            Debug.Log("게시판 포커싱");
                            // Aims at a point one third of the board's height below its top. With
                            // currPos.y = -1200 the content y becomes 1020.
                            var currPos = boardObject.rectTransform.anchoredPosition + stageAreas[data.stageName].anchoredPosition
                            - new Vector2(0, boardObject.rectTransform.sizeDelta.y * 0.33f);
                            bgContent.anchoredPosition = new Vector2(0, -currPos.y - 180f);

                            // The default selection is the first uncleared event in the
                            // dictionary's enumeration order.
                            foreach (var boardEvent in boardEventElements)
                            {
                                if (!boardEvent.Value.IsCleared)
                                {
                                    defaultSelectable = boardEvent.Value.gameObject;
                                    isActiveExistSelectable = true;
                                    break;
                                }
                            }
                        }
                    }
                    // 보스 층 포커싱
                    else if (questBoardBossFloorElements.TryGetValue(currentStageNode.name, out var bossFloor))
                    {
                        // The boss floor is looked up by the stage entity's object name, so it is
                        // found only when that name equals the stage string passed to AddStage.
                        Debug.Log("보스 층 포커싱");
                        if (!isActiveExistSelectable)
                        {
                            var currPos = bossFloor.rectTransform.anchoredPosition + stageAreas[data.stageName].anchoredPosition
                            - new Vector2(0, bossFloor.rectTransform.sizeDelta.y * 0.5f);
                            // The boss floor is enabled and selected, and every board event is
                            // disabled, so the boss floor is the only choice left.
                            bossFloor.SetInteractable(true);
                            defaultSelectable = bossFloor.gameObject;
                            isActiveExistSelectable = true;

                            bgContent.anchoredPosition = new Vector2(0, -currPos.y - 180f);

                            // 보드 이벤트 전부 비활성화
                            foreach (var boardEvent in boardEventElements)
                            {
                                boardEvent.Value.SetInteractable(false);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("보스 층 요소를 찾을 수 없습니다.");
                    }
                }
                else
                {
                    // Normal stage: place the marker on the current floor, then open each
                    // connected floor.
                    if (floorElements.TryGetValue(guid, out var currentFloorElement))
                    {
                        player.position = currentFloorElement.transform.position;
                        var temp = player.anchoredPosition;
                        temp -= new Vector2(0, currentFloorElement.rectTransform.sizeDelta.y * 0.5f);
                        player.anchoredPosition = temp;
                    }

                    // Each connected floor that has an element is enabled and gets a choice line;
                    // the first one fully handled sets the scroll and the default selection.
                    foreach (var neighborFloorID in data.connectionToOtherFloors)
                    {
                        // A connected floor that was never generated or is hidden with no element
                        // is skipped, so later neighbours are still set.
                        if (!DungeonManager.Instance.generatedFloors.TryGetValue(neighborFloorID, out var neighborFloorNode)
                            || !floorElements.TryGetValue(neighborFloorID, out var neighborElementToEnable))
                        {
                            continue;
                        }
                        neighborElementToEnable.SetInteractable(true);

                        if (floorElements.TryGetValue(guid, out var currentFloorElement2) && floorElements.TryGetValue(neighborFloorID, out var neighborFloorElement))
                        {
                            Vector2 curPos = currentFloorElement2.rectTransform.anchoredPosition + stageAreas[data.stageName].anchoredPosition
                                - new Vector2(0, currentFloorElement2.rectTransform.sizeDelta.y * 0.5f);
                            Vector2 nextPos = neighborFloorElement.rectTransform.anchoredPosition + stageAreas[neighborFloorNode.stageName].anchoredPosition
                                - new Vector2(0, neighborFloorElement.rectTransform.sizeDelta.y * 0.5f);
                            floorLines.Add(CreateLine(worldMapChoiceLinePrefab, bgContent, curPos, nextPos));

                            // 가능한 층 중 첫 번째 층 보이기
                            if (!isActiveExistSelectable)
                            {
                                // Centers the view on the middle of the first line. With curPos.y
                                // = -400 and nextPos.y = -600, pos is -320 and the content y
                                // becomes 320.
                                float pos = (curPos.y + nextPos.y) / 2 + 180;
                                bgContent.anchoredPosition = new Vector2(0, -pos);
                                defaultSelectable = neighborFloorElement.gameObject;
                                isActiveExistSelectable = true;
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("월드맵 패널 초기화 도중, 현재 층과 관련한 이벤트 활성화 과정에서 오류가 발생했습니다.");
            Debug.LogError(e);
        }

        // 커서 풀 항상 위로
        cursorPool.SetAsLastSibling();
        player.SetAsLastSibling();

        // Lets Update play the move sound once for this opening.
        moveSoundPlayed = false;

        // 배경 용지 크기 재설정
        float span = 180f * (Mathf.CeilToInt(rectTransform.rect.height / 180f) + 2);
        bgPaper.rectTransform.sizeDelta = new Vector2(bgPaper.rectTransform.sizeDelta.x, span);
    }

    /// <summary>
    /// Undoes OnOpened: resets the cursor location, hides the host cursor, destroys the built
    /// content and restores the HUD.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();

        if (cursorStorage)
        {
            cursorStorage.SerCursorLocation((int)DungeonManager.ECursorLocation.None);
        }

        hostCursor.gameObject.SetActive(false);

        ClearAll();
        openedForCheating = false;

        // HUD 지도 보이기
        UIManager.Instance.GetElement<UI_HUDMapViewer>().ShowMinimap();
        UIManager.Instance.GetElement<UI_LevelUpIndicator>().Hide(false);
        UIManager.Instance.GetElement<UI_HardModeIndicator>().Hide(false);
    }

    bool requestClose;
    /// <summary>
    /// Deferred: the mask animator's CLOSE transition reacts to requestClose, and the real close
    /// happens in CloseAnimation.
    /// </summary>
    public override void Close()
    {
        requestClose = true;
    }

    public void CloseAnimation()
    {
        base.Close();
    }

    /// <summary>
    /// Add stage map.
    /// </summary>
    public void AddStage(string stage)
    {
        // The player's current stage; board events of other town stages are disabled below. It
        // stays null when the player's position is unknown.
        StageEntity currFloorStage = null;
        if (DungeonManager.Instance.eachPlayersPosition.TryGetValue(playerAvatar.netIdentity.netId, out string guid) &&
            DungeonManager.Instance.generatedFloors.TryGetValue(guid, out FloorData currentStageInfo))
        {
            currFloorStage = DungeonManager.Instance.FindStage(currentStageInfo.stageName);
        }

        // Anchor and pivot at top center, so child y values run downward from the area's top as
        // negative numbers.
        RectTransform rt = new GameObject("StageUI_" + stage, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(bgContent, false);
        rt.anchorMax = rt.anchorMin = rt.pivot = new Vector2(0.5f, 1f);
        // A provisional height; AlignContents later overwrites it through SetWorldMapSize.
        bgContent.sizeDelta = new Vector2(bgContent.sizeDelta.x, Mathf.Max(bgContent.sizeDelta.y, Mathf.Abs(rt.anchoredPosition.y) + rt.sizeDelta.y));

        // Throws on a duplicate stage name.
        stageAreas.Add(stage, rt);

        StageEntity stageData = DungeonManager.Instance.FindStage(stage);
        if (stageData)
        {
            stageNames[rt] = stageData.aName;

            if (stageData.worldMapBackgroundSprite)
            {
                stageBackgroundImages[rt] = stageData.worldMapBackgroundSprite;
            }
        }

        // Tracks the lowest bottom edge among the children. An element at y -200 with height 80
        // gives -280, making the area 280 tall.
        float lowestY = 0;

        // A town needs at least two floor nodes; with fewer, its area stays empty with height 0.
        if (stageData is StageEntity_GrasslandTown town)
        {
            var floorNodes = DungeonManager.Instance.GetAllFloorInStage(stage);
            if (floorNodes.Count >= 2)
            {
                // 시작과 끝은 특별한 이벤트 지점 취급
                // 그래서 마을 진입 시작지점 (출구)와 게시판 영역만 따로 만들어야 함
                // 추가로 중간 층 노드는 게시판 이벤트 위치에 배치함
                // 일단 총 배치할 곳은 총 4개

                // 시작지점을 만들자
                var floor = floorNodes[0];
                UI_WorldMapStageElement stageElement = CreateFloorElements(floor, rt, floor.nodeAnchoredPositionX, floor.nodeAnchoredPositionY);
                floorElements.Add(floor.guid, stageElement);
                lowestY = Mathf.Min(lowestY, stageElement.rectTransform.anchoredPosition.y - stageElement.rectTransform.sizeDelta.y);

                // 게시판을 만들자
                var board = Instantiate(town.questSelectionBoardPrefab, rt);
                // With several town stages, this field keeps only the last town's board, which the
                // focus step in OnOpened reads.
                boardObject = board.GetComponent<UI_NewWorldMapStageBoard>();
                // Placed distanceBetweenNodes below the lowest edge so far.
                boardObject.rectTransform.anchoredPosition = new Vector2(0, lowestY - town.distanceBetweenNodes);
                lowestY = Mathf.Min(lowestY, boardObject.rectTransform.anchoredPosition.y - boardObject.rectTransform.sizeDelta.y);

                // 게시판에 이벤트를 만들자
                int visitedEventCount = 0;
                // Only middle nodes become board events, and hidden ones are skipped.
                for (int i = 1; i < floorNodes.Count - 1; i++)
                {
                    if (floorNodes[i].isHidden)
                    {
                        continue;
                    }

                    // Null when no node event matches the floor's id; it is passed on as is.
                    var eventEntity = town.nodeEvents.FirstOrDefault(e => e && e.id == floorNodes[i].questBoardEventId);

                    // 여러번 재생하지 못하는 이벤트인데, 이미 한 경우에도 클리어 처리
                    var floorNodeData = floorNodes[i];
                    // A floor counts as cleared once its guid is in the player's travel history.
                    var clear = playerAvatar.floorTravelHistory.Contains(floorNodeData.guid);
                    if (clear)
                    {
                        visitedEventCount += 1;
                    }

                    // 이벤트 생성 및 초기화
                    var item = Instantiate(town.questSelectionBoardEventPrefab, boardObject.content).GetComponent<UI_NewWorldMapStageBoardEvent>();
                    item.SetEvent(eventEntity, floorNodeData.mainEventType, floorNodeData.threatType, floorNodeData, clear);

                    // 이벤트에 이벤트 연결
                    item.OnClick += HandleBoardEventClicked;

                    // 이벤트 등록
                    boardEventElements.Add(floorNodeData.guid, item);

                    // 현재 플레이어가 있는 층이고, 현재 층이 이 지역이 아니면 상호작용 비활성화
                    if (currFloorStage != null && currFloorStage != stageData)
                    {
                        // Applied only when the current stage is known and differs from this town.
                        item.SetInteractable(false);
                    }
                }
                // Counts only this town's events, unlike the count OnOpened makes across all
                // towns.
                boardObject.SetVisitedEventCount(town.eventCountToClear, visitedEventCount);

                // 레이아웃 갱신하여 크기 정확하게 계산
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(boardObject.rectTransform);

                // 기준점 갱신
                lowestY = Mathf.Min(lowestY, boardObject.rectTransform.anchoredPosition.y - boardObject.rectTransform.sizeDelta.y);

                // 보스를 만들자
                var lastFloor = floorNodes[floorNodes.Count - 1];
                // The boss keeps its stored x, but its y is computed to sit below the board.
                var endFloorObject = CreateFloorElements(lastFloor, rt, lastFloor.nodeAnchoredPositionX, lowestY - town.distanceBetweenNodes);
                floorElements.Add(lastFloor.guid, endFloorObject);
                lowestY = Mathf.Min(lowestY, endFloorObject.rectTransform.anchoredPosition.y - endFloorObject.rectTransform.sizeDelta.y);

                // 그 외에도 현재 어떤 층의 위치에 있는지, 어떤 지역이 로드되어 있는지 정보 가져옴
                questBoardHeadFloorElements.Add(stage, stageElement);
                questBoardBossFloorElements.Add(stage, endFloorObject);
            }
        }
        else
        {
            // Normal stages place each non-hidden floor at its stored position.
            var floorNodes = DungeonManager.Instance.GetAllFloorInStage(stage);
            foreach (var floor in floorNodes)
            {
                if (floor.isHidden)
                {
                    continue;
                }

                UI_WorldMapStageElement stageElement = CreateFloorElements(floor, rt, floor.nodeAnchoredPositionX, floor.nodeAnchoredPositionY);
                floorElements.Add(floor.guid, stageElement);
                lowestY = Mathf.Min(lowestY, stageElement.rectTransform.anchoredPosition.y - stageElement.rectTransform.sizeDelta.y);
            }
        }

        // The area's height is the depth of its lowest child.
        rt.sizeDelta = new Vector2(0, -lowestY);
    }

    /// <summary>
    /// Finds the spawn prefab whose NetworkIdentity assetId matches the floor's prefabAssetId. Its
    /// FloorGenerator supplies a node prefab chosen by the floor's seed, which is instantiated
    /// under parent. The click handler added here is removed in ClearAll.
    /// </summary>
    private UI_WorldMapStageElement CreateFloorElements(FloorData floorNode, RectTransform parent, float x, float y)
    {
        UI_WorldMapStageElement stageElement = Instantiate(NetworkManager.singleton.spawnPrefabs.Find(p => p && p.GetComponent<NetworkIdentity>().assetId == floorNode.prefabAssetId)
            .GetComponent<FloorGenerator>().GetFloorNodePrefab(floorNode.seed), parent).GetComponent<UI_WorldMapStageElement>();
        stageElement.SetFloor(floorNode);
        stageElement.rectTransform.anchoredPosition = new Vector2(x, y);
        stageElement.OnClick += HandleStageElementClicked;

        return stageElement;
    }

    /// <summary>
    /// Unity's Destroy runs at the end of the frame, so the objects stay briefly while the
    /// dictionaries are cleared at once. stageBackgroundImages and stageNames are cleared by
    /// OnOpened instead.
    /// </summary>
    public void ClearAll()
    {
        if (boardObject)
        {
            Destroy(boardObject.gameObject);
            boardObject = null;
        }

        foreach (var area in stageAreas)
        {
            Destroy(area.Value.gameObject);
        }
        stageAreas.Clear();

        foreach (var area in floorLines)
        {
            Destroy(area.gameObject);
        }
        floorLines.Clear();

        foreach (var e in boardEventElements)
        {
            // The handler is removed before destroying so the element no longer refers back to
            // this panel.
            e.Value.OnClick -= HandleBoardEventClicked;
            Destroy(e.Value.gameObject);
        }
        boardEventElements.Clear();
        
        foreach (var e in floorElements)
        {
            e.Value.OnClick -= HandleStageElementClicked;
            Destroy(e.Value.gameObject);
        }
        floorElements.Clear();

        questBoardHeadFloorElements.Clear();
        questBoardBossFloorElements.Clear();
    }

    /// <summary>
    /// Stacks the areas top to bottom in enumeration order with a 90-unit gap, then sizes the
    /// content to match. Heights 500 and 300 put the areas at 0 and -590, for a total height of
    /// 980.
    /// </summary>
    public void AlignContents()
    {
        float meX = 0f + 0;
        float meY = 0f;

        foreach (var v in stageAreas)
        {
            v.Value.anchoredPosition = new Vector2(meX, meY);

            meY -= v.Value.sizeDelta.y;
            meY -= 90;
        }

        SetWorldMapSize(-meY);
    }

    /// <summary>
    /// Changes only the height; the width stays as it is.
    /// </summary>
    public void SetWorldMapSize(float height)
    {
        Vector2 ss = bgContent.sizeDelta;
        ss.y = height;
        bgContent.sizeDelta = ss;
    }

    /// <summary>
    /// Returns idx's offset from the middle slot, rounding the middle down when the count is even.
    /// maxCount 5 with idx 0 gives -2; maxCount 4 with idx 3 gives 2.
    /// </summary>
    public int GetCenteredIndex(int maxCount, int idx)
    {
        if (maxCount <= 0)
        {
            throw new System.ArgumentException("maxCount는 0보다 커야합니다.");
        }

        if (idx < 0 || idx >= maxCount)
        {
            throw new System.ArgumentException("idx는 0 이상 maxCount 미만이어야합니다.");
        }

        int center = (maxCount - 1) / 2;

        return idx - center;
    }

    /// <summary>
    /// A server player calls MoveFloorViaWorldmap with "FLOORSTARTING"; any other player sends
    /// MoveToFloorAppeal for the same floor guid.
    /// </summary>
    private void HandleBoardEventClicked(UI_NewWorldMapStageBoardEvent boardEvent)
    {
        Debug.Log("Board Event Clicked");
        if (playerAvatar.isServer)
        {
            playerAvatar.MoveFloorViaWorldmap(boardEvent.floor.guid, true, "FLOORSTARTING");
        }
        else
        {
            playerAvatar.MoveToFloorAppeal(boardEvent.floor.guid);
        }
    }

    /// <summary>
    /// Same routing as board events, using the clicked floor's guid.
    /// </summary>
    private void HandleStageElementClicked(UI_WorldMapStageElement stage)
    {
        Debug.Log("Next Floor Clicked");
        if (playerAvatar.isServer)
        {
            playerAvatar.MoveFloorViaWorldmap(stage.floor.guid, true, "FLOORSTARTING");
        }
        else
        {
            playerAvatar.MoveToFloorAppeal(stage.floor.guid);
        }
    }

    // 특정 플레이어 위치로 커서 이동 연출
    public void MovementPing(string floorGuid)
    {
        // Shows the host cursor on the floor, restarts its animation, then flashes the floor and
        // plays the click sound. A board event with that guid also flashes and plays the sound; an
        // unknown guid does nothing.
        if (floorElements.TryGetValue(floorGuid, out var element))
        {
            hostCursor.gameObject.SetActive(true);
            hostCursor.position = element.rectTransform.position;
            hostCursor.SetAsLastSibling();
            hostCursorAnimator.SetEntryState();
            element.ActiveWhiteOverlay();
            floorClickSoundEvent.Play();
        }

        if (boardEventElements.TryGetValue(floorGuid, out var boardEvent))
        {
            boardEvent.ActiveWhiteOverlay();
            floorClickSoundEvent.Play();
        }
    }

    // 특정 층 강조 연출
    public void MovementAppeal(string floorGuid)
    {
        // Flash only, without the cursor or the sound that MovementPing adds.
        if (floorElements.TryGetValue(floorGuid, out var element))
        {
            element.ActiveWhiteOverlay();
        }

        if (boardEventElements.TryGetValue(floorGuid, out var boardEvent))
        {
            boardEvent.ActiveWhiteOverlay();
        }
    }

    /// <summary>
    /// The line starts at from, its height is the distance to to, and its z rotation comes from the
    /// direction vector. From (0,0) to (0,-300) gives a height of 300. Making it the first sibling
    /// draws it behind the floor elements.
    /// </summary>
    private RectTransform CreateLine(RectTransform prefab, RectTransform parent, Vector2 from, Vector2 to)
    {
        RectTransform line = Instantiate(prefab);
        line.SetParent(parent, false);
        line.SetAsFirstSibling();

        line.anchoredPosition = from;

        Vector2 dir = to - from;
        line.sizeDelta = new Vector2(line.sizeDelta.x, dir.magnitude);

        float angle = BratavexUtility.GetAngleFromVector(dir);
        line.eulerAngles = new Vector3(0, 0, angle);

        return line;
    }

    /// <summary>
    /// An unknown netId does nothing.
    /// </summary>
    public void RemovePlayerCursor(uint netId)
    {
        if (playerMouseCursors.TryGetValue(netId, out var cursor))
        {
            Destroy(cursor.gameObject);
            playerMouseCursors.Remove(netId);
        }
    }

    /// <summary>
    /// Only looks up existing cursors and never creates one; it returns null when the netId has
    /// none.
    /// </summary>
    public MultiplayerMouseCursor GetPlayerCursor(uint netId)
    {
        // 이미 풀에 있으면 반환
        if (playerMouseCursors.TryGetValue(netId, out var cursor))
        {
            return cursor;
        }

        return null;
    }
}
