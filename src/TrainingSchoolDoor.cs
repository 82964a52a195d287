/*
 * Opens a training-area picker when the locally observed player uses the door. Awake subscribes
 * HandleInteraction to the sibling Interactable, and OnDestroy removes it. An area is offered if
 * the player is doing one of its listed quests, its destiny unlock switch is on, or its
 * cleared-quest save flag is set. With none offered, a timed system message appears. Otherwise a
 * list ending in Cancel opens, and a choice moves the player to that floor, found by name.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class TrainingSchoolDoor : MonoBehaviour
{
    #region 检测玩家是否会被要求去的任务
    /// <summary>
    /// Being on any quest in a weapon's list makes that weapon's area selectable.
    /// </summary>
    public DestinyQuestEntity[] greatswordQuests = new DestinyQuestEntity[0];
    public DestinyQuestEntity[] daggerQuests = new DestinyQuestEntity[0];
    public DestinyQuestEntity[] crossbowQuests = new DestinyQuestEntity[0];
    public DestinyQuestEntity[] katanaQuests = new DestinyQuestEntity[0];
    #endregion

    #region 挑选了地点之后的提示
    public LocalizedString whereToGoMessage = new("UI_MessageBox_WhereToGo");
    public LocalizedString noTrainingAreaMessage = new("UI_MessageBox_NoTrainingArea");
    public LocalizedString cancelMessage = new("UI_MessageBox_Cancel");
    #endregion


    /// <summary>
    /// Taken from the same object in Awake and used there and in OnDestroy without a null check, so
    /// an Interactable must be present.
    /// </summary>
    private Interactable interactable;
    public FloorGenerator greatswordTraining;
    public FloorGenerator daggerTraining;
    public FloorGenerator crossbowTraining;
    public FloorGenerator katanaTraining;
    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    private void HandleInteraction(GameObject actor)
    {
        // 获取玩家的控制器
        if (actor.TryGetComponent<PlayerAvatar>(out var player))
        {
            // Only the player this machine's camera observes gets the menu; other actors'
            // interactions do nothing here.
            if (actor == GameCamera.Instance.Observer.gameObject)
            {
                bool needToGreatswordTraining = false;
                bool needToDaggerTraining = false;
                bool needToCrossbowTraining = false;
                bool needToKatanaTraining = false;

                //检测玩家是否有制定装备的任务，如果有则让玩家前往任务训练场
                var questController = actor.GetComponent<QuestController>();
                // Without a QuestController, all four flags stay false and only switches and save
                // flags count.
                if (questController)
                {
                    foreach (var item in greatswordQuests)
                    {
                        if (questController.IsDoingQuest(item.id)) { needToGreatswordTraining = true; }
                    }
                    foreach (var item in daggerQuests)
                    {
                        if (questController.IsDoingQuest(item.id)) { needToDaggerTraining = true; }
                    }
                    foreach (var item in crossbowQuests)
                    {
                        if (questController.IsDoingQuest(item.id)) { needToCrossbowTraining = true; }
                    }
                    foreach (var item in katanaQuests)
                    {
                        if (questController.IsDoingQuest(item.id)) { needToKatanaTraining = true; }
                    }
                }

                // Parallel lists: showingTraining holds the display texts and showingTrainingName
                // the floor names, kept at the same indices so the chosen index maps to a floor.
                List<string> showingTraining = new();
                List<string> showingTrainingName = new();

                //检查玩家是否有相关的任务，如果有的话则添加该场景
                //检查是否有开关开启
                if ((needToGreatswordTraining) || SwitchManager.GetDestinySwitch("GreatswordUnlocked") || SaveManager.Current.GetBool("DestinyQuest_Destiny_GreatSword_1_Cleared", false))
                {
                    showingTraining.Add(greatswordTraining.aName.ToString());
                    showingTrainingName.Add(greatswordTraining.name);
                }

                if (needToDaggerTraining || SwitchManager.GetDestinySwitch("DaggerUnlocked") || SaveManager.Current.GetBool("DestinyQuest_Destiny_Dagger_2_Cleared", false))
                {
                    showingTraining.Add(daggerTraining.aName.ToString());
                    showingTrainingName.Add(daggerTraining.name);
                }
                if (needToCrossbowTraining || SwitchManager.GetDestinySwitch("CrossbowUnlocked") || SaveManager.Current.GetBool("DestinyQuest_Destiny_Crossbow_1_Cleared", false))
                {
                    showingTraining.Add(crossbowTraining.aName.ToString());
                    showingTrainingName.Add(crossbowTraining.name);
                }
                if (needToKatanaTraining || SwitchManager.GetDestinySwitch("KatanaUnlocked") || SaveManager.Current.GetBool("DestinyQuest_Destiny_Katana_1_Cleared", false))
                {
                    showingTraining.Add(katanaTraining.aName.ToString());
                    showingTrainingName.Add(katanaTraining.name);
                }

                if (showingTrainingName.Count == 0)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(noTrainingAreaMessage.ToString(), 3f, false);
                }
                else
                {
                    // Cancel is appended last, with the sentinel name "Cancel" that the callback
                    // treats as doing nothing.
                    showingTraining.Add(cancelMessage.ToString());
                    showingTrainingName.Add("Cancel");
                    // The callback gets the chosen index into both lists. For example, with dagger
                    // and katana offered, 0 is dagger, 1 is katana and 2 is Cancel.
                    UIManager.Instance.GetElement<UI_MessageBox_List>().Open(whereToGoMessage.ToString(), (int listIdx) =>
                    {
                        Debug.Log(showingTrainingName[listIdx]);
                        if (showingTrainingName[listIdx] != ("Cancel"))
                        {
                            //存在多个Guid相同的情况，通过名称索引
                            var floorData = DungeonManager.Instance.FindFloorByName(showingTrainingName[listIdx]);
                            // floorData is used without a null check, so each training
                            // FloorGenerator's object name must match a floor DungeonManager can
                            // find.
                            DungeonManager.Instance.MoveFloor(player, floorData.guid, "FLOORSTARTING", 0);
                        }
                    }, showingTraining);
                }
            }
        }
    }
}
