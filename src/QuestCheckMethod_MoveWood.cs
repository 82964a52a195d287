/*
 * Mirrors the saved run value WOOD_DELIVERY_COUNT into progressCount, re-reading it whenever an
 * item is removed from the avatar's inventory on the server. The progress text is refreshed and
 * the goal is tested only when the saved value has changed.
 */
using UnityEngine;

public class QuestCheckMethod_MoveWood : QuestCheckMethod
{
    public int goal = 2;
    private int progressCount = 0;

    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);

        // A missing or destroyed Inventory skips the subscription, and Disconnect makes the same
        // check before unsubscribing.
        if (Controller.Avatar.Inventory)
        {
            Controller.Avatar.Inventory.OnItemRemovedForServer += Inventory_OnItemRemovedForServer;
        }
    }
    public override void Disconnect()
    {
        if (Controller.Avatar.Inventory)
        {
            Controller.Avatar.Inventory.OnItemRemovedForServer -= Inventory_OnItemRemovedForServer;
        }
        base.Disconnect();
    }
    private void Inventory_OnItemRemovedForServer(ItemPosition obj)
    {
        // The removal only prompts a re-read, because the delivery count itself lives in the run
        // save.
        int newData = SaveManager.CurrentRun.GetInt("WOOD_DELIVERY_COUNT");
        if (newData != progressCount)
        {
            progressCount = newData;

            UpdateObjectiveProgress();
            if (progressCount >= goal)
            {
                Archive();
            }
        }
    }

    public override string GetObjectiveString()
    {
        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("COUNTER", progressCount.ToString()),
            new Loc.KeywordValue("GOAL", goal.ToString())
        };
        return Loc.Convert(base.GetObjectiveString(), keywordValues);
    }
}
