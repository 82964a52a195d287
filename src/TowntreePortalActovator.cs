/*
 * Shows or hides portalObject from a flag the server computes. On start and on each timer tick in
 * LateUpdate, the server combines an optional chapter test with the switch named by key. It writes
 * the result to the synced value, whose hook applies it to the portal. Both places repeat the same
 * calculation, so a change to one must be made in the other.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 细心的迷雾骑士已发现进入万界神树的方法
/// </summary>
public class TowntreePortalActovator : NetworkBehaviour
{
    [SyncVar(hook = nameof(HookValue))]
    public bool value;
    /// <summary>
    /// Mirror's generated setter with dirty bit 1; it passes HookValue as the change hook.
    /// </summary>
    public bool Networkvalue { get => value; set => GeneratedSyncVarSetter(value, ref this.value, 1uL, HookValue); }

    public GameObject portalObject;

    [Header("Chapter Condition")]
    public bool useChapterCondition = false; // 是否生效章节条件
    public bool reverseCondition; // 是否反转条件
    public int targetChapter = -1; // 目标章节编号，如果不生效章节条件的话这个将不生效

    [Header("Switch")]
    public string key = "EnableTowntreePortal";
    public bool isDestinySwitch = true;

    private void HookValue(bool oldValue, bool newValue)
    {
        if(portalObject)
            portalObject.SetActive(newValue);
    }
    private Timer delayTimer = new Timer(0.5f);
    public override void OnStartServer()
    {
        base.OnStartServer();

        bool chapterConditionMatch = true;
        // With no DungeonManager, or no ChapterNum entry, the chapter counts as 0.
        int currentChapter = DungeonManager.Instance != null ? DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("ChapterNum", 0) : 0;
        // For example, targetChapter 2 in chapter 2 gives true, or false with reverseCondition
        // set, and any other chapter gives the opposite. A targetChapter of -1 or the condition
        // turned off leaves the match true.
        if (useChapterCondition && targetChapter != -1)
        {
            if(currentChapter == targetChapter)
            {
                chapterConditionMatch = !reverseCondition;
            }
            else
            {
                chapterConditionMatch = reverseCondition;
            }
        }

        //获取到开关的状态
        bool isKeyNotEmpty = !string.IsNullOrWhiteSpace(key);
        bool switchValue = true;
        // An empty or whitespace key counts as an on switch, so only the chapter test decides.
        if(isKeyNotEmpty)
        {
            if (isDestinySwitch)
            {
                switchValue = SwitchManager.GetDestinySwitch(key);
            }
            else
            {
                switchValue = SwitchManager.GetSwitch(key);
            }
        }
            

        Networkvalue = switchValue && chapterConditionMatch;

        // Applied directly so the server's portal matches even if no hook runs, such as when the
        // value equals its default. Unlike in HookValue, portalObject must be assigned here.
        portalObject.SetActive(value);
    }
    [ServerCallback]
    private void LateUpdate()
    {
        if (!NetworkServer.active)
            return;

        if (delayTimer.Update(Time.deltaTime))
        {
            // 检查章节条件
            bool chapterConditionMatch = true;
            int currentChapter = DungeonManager.Instance != null ? DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("ChapterNum", 0) : 0;
            if (useChapterCondition && targetChapter != -1)
            {
                if (currentChapter == targetChapter)
                {
                    chapterConditionMatch = !reverseCondition;
                }
                else
                {
                    chapterConditionMatch = reverseCondition;
                }
            }

            // 获取到开关的状态
            bool isKeyNotEmpty = !string.IsNullOrWhiteSpace(key);
            bool switchValue = true;
            if (isKeyNotEmpty)
            {
                if (isDestinySwitch)
                {
                    switchValue = SwitchManager.GetDestinySwitch(key);
                }
                else
                {
                    switchValue = SwitchManager.GetSwitch(key);
                }
            }

            Networkvalue = switchValue && chapterConditionMatch;
        }
    }
}
