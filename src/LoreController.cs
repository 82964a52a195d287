/*
 * Unlocks lore entries for the locally owned player avatar and decides when the lore-update
 * indicator should open. On Awake it subscribes to the avatar's local data storage, which reports
 * main-quest progress. Each progress value unlocks every entry up to its threshold, and some
 * entries also need a save-data counter, a destiny switch or a custom stat. Unlocking only raises
 * a pending flag, and LateUpdate opens the indicator when the timer's Update returns true.
 * ActivateLore unlocks a single entry directly and saves when the avatar is outside a dungeon.
 */
using Mirror;
using UnityEngine;

public class LoreController : MonoBehaviour
{
    public PlayerAvatar Avatar { get; private set; }

    private PlayerLocalDataStorage localDataStorage;

    [Message("메인 퀘스트가 진행되면서 자동으로 기록되는 로어 데이터들 + 이미 진행중인 플레이어들이 놓친 챕터 로어들도")]
    [Header("Prologue Lore Data")]
    public LoreEntity[] prologueClearLore;

    [Header("Chapter 1 Lore Data")]
    public LoreEntity chapter1RylieTalkLore;
    public LoreEntity chapter1AskardBattleLore;
    public LoreEntity[] chapter1ClearLore;
    public LoreEntity[] chapter1CompleteLore;

    [Header("Chapter 2 Lore Data")]
    public LoreEntity chapter2AskardBattleLore;
    public LoreEntity chapter2ClearLore;
    public LoreEntity chapter2CompleteLore;

    [Header("Chapter 3 Lore Data")]
    public LoreEntity chapter3AskardBattleLore;
    public LoreEntity chapter3EnterCrackLore;
    public LoreEntity chapter3MeetHero_1_Lore;
    public LoreEntity chapter3MeetHero_2_Lore;
    public LoreEntity chapter3MeetHero_3_Lore;
    public LoreEntity chapter3CompleteLore;

    /// <summary>
    /// Set by any new unlock and cleared when LateUpdate opens the indicator, so several unlocks in
    /// between open it only once.
    /// </summary>
    private bool LoreUpdated = false;
    public Timer loreUpdateVeryFirstDelayTimer = new Timer(2f, false, false);

    private void Awake()
    {
        Avatar = GetComponent<PlayerAvatar>();
        // If the avatar has no PlayerLocalDataStorage, no subscription happens and progress-driven
        // unlocks never run.
        localDataStorage = Avatar.GetComponent<PlayerLocalDataStorage>();

        if (localDataStorage != null)
        {
            localDataStorage.OnMainQuestProgressChangedClientside += OnMainQuestProgressChanged;
        }
    }

    private void OnDestroy()
    {
        if (localDataStorage != null)
        {
            // Pairs with the subscription in Awake, so a destroyed controller no longer receives
            // progress events.
            localDataStorage.OnMainQuestProgressChangedClientside -= OnMainQuestProgressChanged;
        }
    }

    /// <summary>
    /// 일지 업데이트
    /// </summary>
    private void LateUpdate()
    {
        // Unscaled delta time keeps the timer advancing even when Time.timeScale is zero.
        if (loreUpdateVeryFirstDelayTimer.Update(Time.unscaledDeltaTime))
        {
            if (LoreUpdated)
            {
                LoreUpdated = false;
                UIManager.Instance.GetElement<UI_LoreUpdateIndicator>().Open();
            }
        }
    }

    /// <summary>
    /// 새로운 로어를 기록하는 역할
    /// </summary>
    public void ActivateLore(LoreEntity loreEntity)
    {
        // Only the locally owned avatar records lore, because viewed flags are written to the
        // local save.
        if (!Avatar.isOwned) return;
        if (loreEntity == null) return;

        // 새로운 로어인지 확인합니다.
        if (loreEntity.MarkAsViewed())
        {
            // Reached only when MarkAsViewed reports a new view, meaning the key is non-empty and
            // had not been viewed, so repeat calls neither set the flag nor save.
            LoreUpdated = true;

            // 인던 내부 저장 방지
            if (Avatar.isInDungeon == 0)
            {
                // While isInDungeon is nonzero this save is skipped, and the viewed flag stays set
                // only in SaveManager.Current.
                SaveManager.Save(true, false);
            }
        }
    }

    /// <summary>
    /// 스토리 진행도가 업데이트될 때 실행되는 함수
    /// </summary>
    private void OnMainQuestProgressChanged(int progress)
    {
        // Other players' avatars also receive progress changes, but they must not write lore into
        // the local save.
        if (!Avatar.isOwned) return;

        // 변경사항이 하나라도 있으면 updated를 true로 변경
        bool updated = false;

        // 진행도가 1이상이면 프롤로그 내용 해금
        if (progress >= 1)
        {
            // The thresholds add up: progress 5, for example, runs the blocks for 1, 2, 3, 4 and
            // 5, so a player who missed earlier events still gets earlier chapters' lore.
            foreach (var lore in prologueClearLore)
            {
                // Entries already viewed leave updated false, so replaying the same progress does
                // not reopen the indicator.
                if (!lore.IsViewed())
                {
                    lore.MarkAsViewed();
                    updated = true;
                }
            }

            // Besides the progress threshold, this entry needs the MainDungeonPortal destiny
            // switch, which counts as off when unset.
            if (SwitchManager.GetDestinySwitch("MainDungeonPortal", false) &&
                !chapter1RylieTalkLore.IsViewed())
			{
                chapter1RylieTalkLore.MarkAsViewed();
                updated = true;
            }

            // Boss-clear counters come from the current save, and any count above zero counts as
            // cleared.
            if (SaveManager.Current.GetInt("BossCleared_Boss_Askard", 0) > 0 &&
                !chapter1AskardBattleLore.IsViewed())
            {
                chapter1AskardBattleLore.MarkAsViewed();
                updated = true;
            }
        }

        if (progress >= 2)
        {
            foreach (var lore in chapter1ClearLore)
            {
                if (!lore.IsViewed())
                {
                    lore.MarkAsViewed();
                    updated = true;
                }
            }
        }

        if (progress >= 3)
        {
            foreach (var lore in chapter1CompleteLore)
            {
                if (!lore.IsViewed())
                {
                    lore.MarkAsViewed();
                    updated = true;
                }
            }

            // This entry is checked from progress 3, one step before chapter2ClearLore, and needs
            // its own chapter-2 boss counter.
            if (SaveManager.Current.GetInt("BossCleared_Boss_Askard_Chapter2", 0) > 0 &&
                !chapter2AskardBattleLore.IsViewed())
            {
                chapter2AskardBattleLore.MarkAsViewed();
                updated = true;
            }
        }

        // 진행도가 4이상이면 챕터 2 클리어 내용 해금
        if (progress >= 4)
        {
            if (!chapter2ClearLore.IsViewed())
            {
                chapter2ClearLore.MarkAsViewed();
                updated = true;
            }
        }

        // 진행도가 5이상이면 조건에 따라 챕터 2 완료 및 챕터 3 내용 해금
        if (progress >= 5)
        {
            // Needs the HARDMODEUNLOCK custom stat above zero in addition to progress 5.
            if (Avatar.GetCustomStatUnsafe("HARDMODEUNLOCK") > 0 &&
                !chapter2CompleteLore.IsViewed())
            {
                chapter2CompleteLore.MarkAsViewed();
                updated = true;
            }

            if (SaveManager.Current.GetInt("BossCleared_Boss_Askard_Chapter3", 0) > 0 &&
                !chapter3AskardBattleLore.IsViewed())
            {
                chapter3AskardBattleLore.MarkAsViewed();
                updated = true;
            }

            // Unlocks after at least one recorded chapter-3 clear.
            if (SaveManager.Current.GetInt("Chapter3ClearCount", 0) >= 1 &&
                !chapter3EnterCrackLore.IsViewed())
            {
                chapter3EnterCrackLore.MarkAsViewed();
                updated = true;
            }
        }

        // 진행도가 6이상이면 챕터 3 내용 해금
        if (progress >= 6)
        {
            if (!chapter3MeetHero_1_Lore.IsViewed())
            {
                chapter3MeetHero_1_Lore.MarkAsViewed();
                updated = true;
            }
        }

        // 진행도가 8이상이면 챕터 3 내용 해금
        if (progress >= 8)
        {
            if (!chapter3MeetHero_2_Lore.IsViewed())
            {
                chapter3MeetHero_2_Lore.MarkAsViewed();
                updated = true;
            }
        }

        // 진행도가 10이상이면 챕터 3 내용 해금
        if (progress >= 10)
        {
            if (!chapter3MeetHero_3_Lore.IsViewed())
            {
                chapter3MeetHero_3_Lore.MarkAsViewed();
                updated = true;
            }
        }

        // 진행도가 11이상이면 챕터 3 완료 내용 해금
        if (progress >= 11)
        {
            if (!chapter3CompleteLore.IsViewed())
            {
                chapter3CompleteLore.MarkAsViewed();
                updated = true;
            }
        }

        // 변경사항이 있으면 로어 업데이트 표시
        if (updated)
        {
            // Unlike ActivateLore, progress unlocks do not call SaveManager.Save; they only raise
            // the pending indicator flag.
            LoreUpdated = true;
        }
    }
}
