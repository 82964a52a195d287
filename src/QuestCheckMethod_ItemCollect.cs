/*
 * Completes when the avatar's inventory holds at least goalCount of targetItem in total. On each
 * server-side inventory update it recounts from scratch over every storage slot, summing the
 * quantities of matching stacks. Items that leave the inventory therefore lower the shown counter
 * again.
 */
using UnityEngine;

public class QuestCheckMethod_ItemCollect : QuestCheckMethod
{
    public ItemEntity targetItem;
    public int goalCount = 5;
    int counter = 0;

    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);

        Controller.Avatar.Inventory.OnItemUpdatedForServer += HandleItemUpdated;
    }
    public override void Disconnect()
    {
        Controller.Avatar.Inventory.OnItemUpdatedForServer -= HandleItemUpdated;
        base.Disconnect();
    }
    public override string GetObjectiveString()
    {
        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("COUNTER", counter.ToString()),
            new Loc.KeywordValue("GOAL", goalCount.ToString())
        };
        return Loc.Convert(base.GetObjectiveString(), keywordValues);
    }

    private void HandleItemUpdated()
    {
        // Reset before the recount, so the value is a snapshot rather than a running tally; stacks
        // of 3 and 4 give 7. Until the first update event arrives, the counter shows 0.
        counter = 0;
        for (int i = 0; i < Controller.Avatar.Inventory.CurrentInventoryStorage; i++)
        {
            ItemPosition pos = Controller.Avatar.Inventory.IdxToPos(i);
            NewItemOwnInstance item = Controller.Avatar.Inventory.FindItem(pos);
            if (item != null && item.Entity == targetItem)
            {
                counter += item.Quantity;
            }
        }

        UpdateObjectiveProgress();

        if (counter >= goalCount)
        {
            Archive();
        }
    }
}
