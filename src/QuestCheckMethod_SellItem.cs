/*
 * Counts how many of targetItem the avatar sells, using the server-side sell event, and completes
 * once sold reaches targetQuantity. The handler only adds to the tally. Completion is tested in
 * Unity's Update, and only while UIManager reports no current control stack.
 */
using UnityEngine;

public class QuestCheckMethod_SellItem : QuestCheckMethod
{
	public ItemEntity targetItem;
	public int targetQuantity = 1;
	int sold = 0;

	private void Update()
	{
		if (UIManager.Instance.CurrentControlStack == null && sold >= targetQuantity)
        {
			Archive();
        }
	}

	public override string GetObjectiveString()
	{
		Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("ITEMNAME", targetItem.Name),
			new Loc.KeywordValue("COUNTER", sold.ToString()),
			new Loc.KeywordValue("GOAL", targetQuantity.ToString()),

		};
		return Loc.Convert(base.GetObjectiveString(), keywordValues);
	}

	public override void Connect(QuestController controller, IQuest quest)
    {
		base.Connect(controller, quest);

		Controller.Avatar.OnSellItemServerside += CheckItem;
    }

	public override void Disconnect()
    {
		Controller.Avatar.OnSellItemServerside -= CheckItem;
		base.Disconnect();
	}

	void CheckItem(ItemEntity item, int quantity)
	{
		// Null or destroyed item entities are ignored. The quantity of a matching sale is added as
		// given.
		if (!item) return;

		if (item == targetItem)
		{
			sold += quantity;
			UpdateObjectiveProgress();
		}
	}
}
