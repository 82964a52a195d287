/*
 * Takes on item categories from its left and right neighbours in the inventory grid. It counts
 * each category across both neighbours, and every category that reaches `match` occurrences goes
 * into a SyncHashSet that Mirror mirrors to clients. Each pre-set-effect refresh clears and
 * re-searches the categories, and disabling clears them. On the server, each change to the set
 * sends TargetItemIconDirty to the owner's connection. GetSubIconImage repeats the same neighbour
 * count for any given slot to pick an icon. Example with match 2: left {Fire, Ice} and right {Ice}
 * gives Ice=2, which is assigned, and Fire=1, which is not.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Charm_WhitePaper : Charm_StatusInstance
{
	private void Awake()
	{
		// The callback is registered for the component's whole lifetime and removed in OnDestroy.
		this.assignedCategory.Callback += this.OnAssignedCategoryChanged;
	}

	private void OnDestroy()
	{
		this.assignedCategory.Callback -= this.OnAssignedCategoryChanged;
	}

	public override IEnumerable<string> GetItemCategory()
	{
		// Returns the live synced set, so callers see later changes.
		return this.assignedCategory;
	}

	public override int GetSubIconCount()
	{
		return 1;
	}

	public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
	{
		// Non-instance requests get no icon.
		if (!isInstance)
		{
			return null;
		}
		if (!NetworkAvatar || !NetworkAvatar.Inventory)
		{
			return null;
		}
		// Uses the slot passed in, not this item's stored position, so the icon reflects the slot
		// being drawn.
		NewItemOwnInstance itemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(pos.x + 1), pos.y));
		NewItemOwnInstance itemOwnInstance2 = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(pos.x - 1), pos.y));
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		List<NewItemOwnInstance> list = new List<NewItemOwnInstance>();
		if (itemOwnInstance != null)
		{
			list.Add(itemOwnInstance);
		}
		if (itemOwnInstance2 != null)
		{
			list.Add(itemOwnInstance2);
		}
		foreach (NewItemOwnInstance itemOwnInstance3 in list)
		{
			Charm_Basic charm = itemOwnInstance3.Charm;
			if (charm)
			{
				foreach (string text in charm.GetItemCategory())
				{
					if (!dictionary.ContainsKey(text))
					{
						dictionary[text] = 1;
					}
					else
					{
						Dictionary<string, int> dictionary2 = dictionary;
						string key = text;
						int num = dictionary2[key];
						dictionary2[key] = num + 1;
					}
				}
			}
		}
		// Returns the first qualifying category that has a database entry; since Dictionary order
		// is not specified, the choice among several qualifying categories is unspecified.
		foreach (KeyValuePair<string, int> keyValuePair in dictionary)
		{
			if (keyValuePair.Value >= this.match)
			{
				ItemCategoryEntity itemCategoryEntity = ItemDatabase.FindItemCategory(keyValuePair.Key);
				if (itemCategoryEntity)
				{
					return itemCategoryEntity.categoryIcon;
				}
			}
		}
		return null;
	}

	public override void OnPreSetEffectRefreshed()
	{
		base.OnPreSetEffectRefreshed();
		// Clearing first matters because searchedCategory is a field, and counts from the previous
		// layout would otherwise add up.
		this.ClearCategory();
		this.SearchCategory();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		this.ClearCategory();
	}

	private void SearchCategory()
	{
		// When disabled, the set stays empty after the clear.
		if (!base.IsEffectEnabled)
		{
			return;
		}
		List<NewItemOwnInstance> list = new List<NewItemOwnInstance>();
		NewItemOwnInstance itemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(this.Item.XIdx + 1), this.Item.YIdx));
		NewItemOwnInstance itemOwnInstance2 = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(this.Item.XIdx - 1), this.Item.YIdx));
		if (itemOwnInstance != null)
		{
			list.Add(itemOwnInstance);
		}
		if (itemOwnInstance2 != null)
		{
			list.Add(itemOwnInstance2);
		}
		foreach (NewItemOwnInstance itemOwnInstance3 in list)
		{
			Charm_Basic charm = itemOwnInstance3.Charm;
			if (charm)
			{
				foreach (string text in charm.GetItemCategory())
				{
					if (!this.searchedCategory.ContainsKey(text))
					{
						this.searchedCategory[text] = 1;
					}
					else
					{
						Dictionary<string, int> dictionary = this.searchedCategory;
						string key = text;
						int num = dictionary[key];
						dictionary[key] = num + 1;
					}
				}
			}
		}
		using (Dictionary<string, int>.Enumerator enumerator = this.searchedCategory.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, int> keyValuePair = enumerator.Current;
				if (keyValuePair.Value >= this.match)
				{
					// Each key added to the synced set fires OnAssignedCategoryChanged.
					this.assignedCategory.Add(keyValuePair.Key);
				}
			}
		}
	}

	private void ClearCategory()
	{
		this.searchedCategory.Clear();
		this.assignedCategory.Clear();
	}

	private void OnAssignedCategoryChanged(SyncSet<string>.Operation op, string item)
	{
		// Only the server, with a live avatar that has a client connection, sends the icon
		// refresh.
		if (!base.isServer)
		{
			return;
		}
		if (!NetworkAvatar)
		{
			return;
		}
		if (NetworkAvatar.connectionToClient == null)
		{
			return;
		}
		this.TargetItemIconDirty(NetworkAvatar.connectionToClient);
	}

	public Dictionary<string, int> searchedCategory = new Dictionary<string, int>();

	public readonly SyncHashSet<string> assignedCategory = new SyncHashSet<string>();

	/// <summary>
	/// This is the number of neighbour occurrences a category needs before it is assigned.
	/// </summary>
	public int match = 2;
}
