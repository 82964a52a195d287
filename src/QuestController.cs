/*
 * Runs one player's quests. Accepting a quest creates its objective and fail-criterion check
 * objects as children, connects them and listens for them to archive. When every objective of a
 * quest is archived, or any fail criterion is, the quest is queued and cleared or failed on a
 * later Update. Clearing or failing disconnects and destroys the check objects and raises the
 * matching event. A clear also hands out rewards, starts the next quest and saves destiny
 * progress. Game over fails every active quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The type field picks which of the other fields apply: the destinyChange fields for
/// DestinyChange, rerollDiceValue for RerollDice and status for PermanentStatus.
/// </summary>
[Serializable]
public class QuestReward
{
	public enum Type
	{
		Item, Gold, Weapon, DestinyChange,
		RerollDice,
		PermanentStatus,
		PotionStorage,
	}
	public Type type;
	public ItemEntity itemValue;
	public WeaponEntity weaponValue;
	public int goldValue = 500;
    public string destinyChangeKey = "";
    public bool destinyChangeValue;
    public bool destinyChangeNotify = true;
    public int rerollDiceValue;
    public string status = "";
}

public class QuestController : MonoBehaviour
{
    /// <summary>
    /// Keyed by quest ID, so a second quest with an ID already in use is rejected even if it is a
    /// different instance. The two dictionaries below are keyed by the IQuest instance itself.
    /// </summary>
    private Dictionary<string, IQuest> currentDoingQuests = new Dictionary<string, IQuest>();
    
    private Dictionary<IQuest, List<QuestCheckMethod>> objectivesByQuest = new Dictionary<IQuest, List<QuestCheckMethod>>();
    private Dictionary<IQuest, List<QuestCheckMethod>> failCriteriasByQuest = new Dictionary<IQuest, List<QuestCheckMethod>>();

    /// <summary>
    /// Quests waiting for ClearQuest or FailQuest. Because the archive handlers only enqueue, check
    /// objects are never disconnected or destroyed from inside their own Archive call.
    /// </summary>
    private List<DelayedQuestClear> clearedQueue = new List<DelayedQuestClear>();
    private List<DelayedQuestClear> failedQueue = new List<DelayedQuestClear>();

    public UnitAvatar Avatar { get; private set; }

    public delegate void QuestAcceptAction(IQuest quest, bool isContinuedQuest);
    public event QuestAcceptAction OnQuestAccepted;

    public delegate void QuestAction(IQuest quest);
    public event QuestAction OnQuestCleared;
    public event QuestAction OnQuestFailed;

    private PlayerSpawner playerSpawner;
    private void Awake()
    {
        // Requires UnitAvatar and PlayerSpawner on the same object; the game-over subscription
        // dereferences playerSpawner.
        Avatar = GetComponent<UnitAvatar>();
        playerSpawner = GetComponent<PlayerSpawner>();
        playerSpawner.OnGameOverServerside += FailAllQuests;
    }

    private void OnDestroy()
    {
        playerSpawner.OnGameOverServerside -= FailAllQuests;
    }

    private void Start()
    {
        // Runs after Awake has set Avatar, which the created objectives use in Connect.
        UpdateStartingDestinyQuest();
    }
    private void Update()
    {
        // Walks backwards so that RemoveAt doesn't shift the entry that is checked next.
        for(int i = clearedQueue.Count - 1; i >= 0; i--)
        {
            if (clearedQueue[i].timer.Update(Time.deltaTime))
            {
                ClearQuest(clearedQueue[i].quest);
                clearedQueue.RemoveAt(i);
            }
        }

        for (int i = failedQueue.Count - 1; i >= 0; i--)
        {
            if (failedQueue[i].timer.Update(Time.deltaTime))
            {
                FailQuest(failedQueue[i].quest);
                failedQueue.RemoveAt(i);
            }
        }

        // rewardGenerated stays true until a circle cast of radius 0.3, at a random point within
        // one unit of this object, finds nothing on the character-blocking layer mask.
        if (rewardGenerated)
        {
            if (!Physics2D.CircleCast(transform.position + (Vector3)UnityEngine.Random.insideUnitCircle, 0.3f, Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask))
            {
                rewardGenerated = false;
            }
        }
    }

    public void AcceptQuest(IQuest quest, bool continued = false)
    {
        // A duplicate ID is logged and ignored; no check objects are created and OnQuestAccepted
        // is not raised.
        if (currentDoingQuests.ContainsKey(quest.ID))
        {
            Debug.LogWarning("이미 받은 퀘스트입니다.");
            return;
        }

        currentDoingQuests.Add(quest.ID, quest);
        if (!objectivesByQuest.ContainsKey(quest))
        {
            objectivesByQuest[quest] = new List<QuestCheckMethod>();
        }

        for (int i = 0; i < quest.ObjectivesCount; i++)     // 목표들을 생성하고, 퀘스트랑 연결
        {
            // Each prefab instance is parented to this object, so it is destroyed along with the
            // player.
            QuestCheckMethod objInstance = Instantiate(quest.GetObjectivePrefab(i), transform);
            objInstance.name = string.Format("Quest {0} Objective {1}", quest.ID, i);
            objInstance.Connect(this, quest);
            objInstance.OnArchive += OnClearObjective;
            objectivesByQuest[quest].Add(objInstance);
        }

        if (!failCriteriasByQuest.ContainsKey(quest))
        {
            failCriteriasByQuest[quest] = new List<QuestCheckMethod>();
        }
        for (int i = 0; i < quest.FailCriteriasCount; i++)     // 실패조건들 생성
        {
            QuestCheckMethod failCriteriaInstance = Instantiate(quest.GetFailCriteriaPrefab(i), transform);
            failCriteriaInstance.name = string.Format("Quest {0} Fail Criteria {1}", quest.ID, i);
            failCriteriaInstance.Connect(this, quest);
            // Fail criteria report through the same OnArchive event, but it is routed to
            // OnQuestFail.
            failCriteriaInstance.OnArchive += OnQuestFail;
            failCriteriasByQuest[quest].Add(failCriteriaInstance);
        }

        // continued is true when ClearQuest chains into NextQuest.
        OnQuestAccepted?.Invoke(quest, continued);

    }


    public void ClearQuest(IQuest quest)
    {
        // Several archives can queue the same quest more than once; after the first clear the ID
        // is gone, so later entries return here.
        if (!currentDoingQuests.TryGetValue(quest.ID, out IQuest cq)) return;

        currentDoingQuests.Remove(quest.ID);

        // 목표들을 모두 삭제
        List<QuestCheckMethod> objs = objectivesByQuest[quest];
        for (int i = 0; i < objs.Count; i++)
        {
            // Unhooked before Disconnect and Destroy, so a late Archive from an object being torn
            // down can't queue the quest again.
            objs[i].OnArchive -= OnClearObjective;
            objs[i].Disconnect();
            GameObject.Destroy(objs[i].gameObject);
        }
        objs.Clear();
        objectivesByQuest.Remove(quest);

        // 실패조건들을 모두 삭제
        List<QuestCheckMethod> failCriterias = failCriteriasByQuest[quest];
        for (int i = 0; i < failCriterias.Count; i++)
        {
            failCriterias[i].OnArchive -= OnQuestFail;
            failCriterias[i].Disconnect();
            GameObject.Destroy(failCriterias[i].gameObject);
        }
        failCriterias.Clear();
        failCriteriasByQuest.Remove(quest);

        // The quest has already left the active set when listeners run. Rewards are paid next,
        // then the next quest is accepted, and the destiny flag is saved last.
        OnQuestCleared?.Invoke(quest);

        Reward(quest.GetQuestRewards());

        if (quest.NextQuest != null)
        {
            Debug.Log(quest.NextQuest);
            // Accepted with continued = true. A next quest with the same ID is still accepted,
            // because that ID was removed above.
            AcceptQuest(quest.NextQuest, true);
        }


        // 운명의 퀘스트면 저장
        if (quest.IsDestinyQuest)
        {
            // The key "DestinyQuest_<ID>_Cleared" must match the one UpdateStartingDestinyQuest
            // checks, which then skips the quest.
            SaveManager.Current.SetBool("DestinyQuest_" + quest.ID + "_Cleared", true);
            SaveManager.Save();
        }
    }

    public void FailQuest(IQuest quest)
    {
        // Tears down in the same way as ClearQuest, but with no reward, no next quest and no save.
        Debug.Log("퀘스트 실패");
        // Like ClearQuest, returns quietly if the quest is no longer active.
        if (!currentDoingQuests.TryGetValue(quest.ID, out IQuest cq)) return;
        currentDoingQuests.Remove(quest.ID);

        // 목표들을 모두 삭제
        List<QuestCheckMethod> objs = objectivesByQuest[quest];
        for (int i = 0; i < objs.Count; i++)
        {
            objs[i].OnArchive -= OnClearObjective;
            objs[i].Disconnect();
            GameObject.Destroy(objs[i].gameObject);
        }
        objs.Clear();
        objectivesByQuest.Remove(quest);

        // 실패조건들을 모두 삭제
        List<QuestCheckMethod> failCriterias = failCriteriasByQuest[quest];
        for (int i = 0; i < failCriterias.Count; i++)
        {
            failCriterias[i].OnArchive -= OnQuestFail;
            failCriterias[i].Disconnect();
            GameObject.Destroy(failCriterias[i].gameObject);
        }
        failCriterias.Clear();
        failCriteriasByQuest.Remove(quest);

        OnQuestFailed?.Invoke(quest);
    }

    /// <summary>
    /// Returns the live list, not a copy, or null when the quest has no entry because it was never
    /// accepted or has already ended.
    /// </summary>
    public List<QuestCheckMethod> GetObjectiveInstances(IQuest quest)
    {
        if (objectivesByQuest.ContainsKey(quest))
        {
            return objectivesByQuest[quest];
        }
        return null;
    }

    public bool IsDoingQuest(string id)
    {
        return currentDoingQuests.ContainsKey(id);
    }

    /// <summary>
    /// Checks every objective of the archiving objective's quest. With 3 objectives, the first two
    /// archiving queue nothing and the third queues the quest. Each later archive queues it again,
    /// and ClearQuest's early return absorbs the repeats.
    /// </summary>
    void OnClearObjective(QuestCheckMethod objective)
    {
        bool success = true;
        foreach (QuestCheckMethod obj in objectivesByQuest[objective.Quest])
        {
            if (!obj.IsArchived)
            {
                success = false;
                break;
            }
        }
        if (success)
        {
            clearedQueue.Add(new DelayedQuestClear(objective.Quest));
        }
    }
    void OnQuestFail(QuestCheckMethod failCriteria)
    {
        // Unlike clears, failures are deduplicated, so several criteria firing before the queue is
        // processed leave a single entry.
        bool contains = false;
        foreach(var a in failedQueue)
        {
            if(a.quest == failCriteria.Quest)
            {
                contains = true;
                break;
            }
        }
        if (!contains)
        {
            failedQueue.Add(new DelayedQuestClear(failCriteria.Quest));
        }
    }

    private class DelayedQuestClear
    {
        public IQuest quest;
        /// <summary>
        /// Zero duration: the queued quest is handled in a later Update pass rather than inside the
        /// archive callback.
        /// </summary>
        public Timer timer = new Timer(0f);
        public DelayedQuestClear(IQuest quest)
        {
            this.quest = quest;
        }
    }

    /// <summary>
    /// Set by a non-empty reward payout and cleared by the circle-cast check in Update; rewards
    /// keeps the last array paid.
    /// </summary>
    bool rewardGenerated = false;
    QuestReward[] rewards;
    private void Reward(QuestReward[] r)
    {
        // A null or empty array changes neither field.
        if (r == null || r.Length == 0) return;
        rewardGenerated = true;
        rewards = r;

        foreach (var reward in r)
        {
            if (reward.type == QuestReward.Type.DestinyChange)
            {
                // Each destiny switch change is saved immediately.
                SwitchManager.SetDestinySwitch(reward.destinyChangeKey, reward.destinyChangeValue, reward.destinyChangeNotify);
                SaveManager.Save();

                // 특수한 경우 일반 보상이 나가도록..
                    
                    if (reward.destinyChangeKey == "ConvertSephiriteToDiceUnlocked")
                    {
                        // For the ConvertSephiriteToDiceUnlocked key, the player also gets one
                        // GiveUpRewardDice custom stat when this object has a PlayerAvatar.
                        var playerAvatar = GetComponent<PlayerAvatar>();
                        if (playerAvatar)
                        {
                            playerAvatar.AddCustomStat(ECustomStat.GiveUpRewardDice, 1);
                        }
                    }
            }
            else if (reward.type == QuestReward.Type.PotionStorage)
            {
                SwitchManager.SetDestinySwitch("PotionStorageUnlocked", true, true);
                SaveManager.Save();

                var playerAvatar = GetComponent<PlayerAvatar>();
                if (playerAvatar)
                {
                    // Sets the potion storage count to exactly 2 rather than adding to it.
                    playerAvatar.Inventory.NetworknumberOfPotionStorage = 2;
                }
            }
            else if (reward.type == QuestReward.Type.RerollDice)
            {
                var playerAvatar = GetComponent<PlayerAvatar>();
                if (playerAvatar)
                {
                    Debug.Log("주사위 상한 증가");
                    // The saved maximum grows by rerollDiceValue, so a saved 3 with a value of 2
                    // becomes 5. The avatar is then given AddMaxDice(maxRerollDice − rerollDice),
                    // computed from its own fields rather than from the saved number.
                    int max = SaveManager.Current.GetInt("MaxRerollDice");
                    SaveManager.Current.SetInt("MaxRerollDice", max + reward.rerollDiceValue);
                    SaveManager.Save();

                    playerAvatar.AddMaxDice(playerAvatar.maxRerollDice - playerAvatar.rerollDice);
                }
            }
            else if (reward.type == QuestReward.Type.PermanentStatus)
            {
                Debug.Log("영구 상태이상 저장");

                // Statuses accumulate as a comma-separated list: a saved "A" plus status "B"
                // becomes "A,B", and an empty save becomes just "B".
                string savedStr = SaveManager.Current.GetString("PermanentStatus");

                // 콤마로 구분
                if (!string.IsNullOrEmpty(savedStr))
                {
                    savedStr += ",";
                }
                savedStr += reward.status;

                SaveManager.Current.SetString("PermanentStatus", savedStr);
                SaveManager.Save();

                // 지금 받았으면 지금 바로 적용
                UnitAvatar unitAvatar = GetComponent<UnitAvatar>();
                if (unitAvatar)
                {
                    // Applied to this unit at once as well as saved, so the status takes effect
                    // without waiting for the save to be read again.
                    StatusInstance statusInstance = StatusDatabase.CreateStatusEntity(reward.status);
                    statusInstance.SetTarget(unitAvatar);
                    statusInstance.ApplyStatus(true);
                }
            }
        }
    }

    public void UpdateStartingDestinyQuest()
    {
        var values = QuestDatabase.GetAllStartingDestinyQuest();
        // Every starting destiny quest whose cleared flag is not set in the save is accepted as a
        // fresh instance.
        foreach (var value in values)
        {
            if (!SaveManager.Current.GetBool("DestinyQuest_" + value.id + "_Cleared"))
            {
                AcceptQuest(QuestDatabase.GenerateQuestInstance(value, null), false);
            }
        }
    }

    void FailAllQuests()
    {
        // The keys are copied first because FailQuest removes entries from currentDoingQuests,
        // which would break enumeration of the live key collection.
        foreach(var questKey in new List<string>(currentDoingQuests.Keys))
        {
            FailQuest(currentDoingQuests[questKey]);
        }
    }
}
