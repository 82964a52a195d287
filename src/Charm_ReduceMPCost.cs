/*
 * Lowers the cost of a Charm_Magic in the inventory slot directly left of this charm, by a
 * per-level amount. It also adds 1 to the "RAYETSTARFRAGMENT" custom stat while enabled. Each
 * refresh first undoes the previous reduction with ClearMagic and then reapplies it with
 * SearchMagic. The affected charm and the exact amount are remembered so the undo matches. The
 * connection and sub-icon overrides read the same left slot: one marks the slot when it holds no
 * magic charm, and the other shows the held magic's icon when it does.
 */
using UnityEngine;

public class Charm_ReduceMPCost : Charm_Basic
{
	public int[] reducePercentByLevel = new int[3] { 10, 20, 30 };

	private Charm_Magic currentMagicCharm;

	private bool reduceActivated;

	/// <summary>
	/// Amount actually subtracted from currentMagicCharm.AdditionalCost, so it can be restored even
	/// after a level change.
	/// </summary>
	private int reducedPercent;

	public Sprite magicCharmIconSprite;

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.AddCustomStatUnsafe("RAYETSTARFRAGMENT", 1);
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		// Clearing first keeps repeated refreshes from stacking the reduction on the same magic
		// charm.
		ClearMagic();
		SearchMagic();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		ClearMagic();
		NetworkAvatar.AddCustomStatUnsafe("RAYETSTARFRAGMENT", -1);
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			// The "+0;-#" format prints positives and zero with a plus sign, for example 10 →
			// "+10".
			value = reducePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			value = reducePercentByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + reducePercentByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("VALUE", value + "%", Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	private void SearchMagic()
	{
		if (IsEffectEnabled)
		{
			// The left neighbour at the same row is the only slot checked.
			NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(Item.XIdx - 1, Item.YIdx));
			if (newItemOwnInstance != null && newItemOwnInstance.Charm is Charm_Magic charm_Magic)
			{
				currentMagicCharm = charm_Magic;
				reduceActivated = true;
				reducedPercent = reducePercentByLevel.SafeRandomAccess(CurrentLevelToIdx());
				currentMagicCharm.AdditionalCost -= reducedPercent;
			}
			// Pings this charm's slot on every enabled search, whether or not a magic charm was
			// found.
			Inventory.UpdatePing(Item.Position);
		}
	}

	private void ClearMagic()
	{
		if (reduceActivated)
		{
			reduceActivated = false;
			currentMagicCharm.AdditionalCost += reducedPercent;
			reducedPercent = 0;
			currentMagicCharm = null;
		}
	}

	public override CharmConnectionData[] GetConnectedCharmPositions()
	{
		if (!IsEffectEnabled)
		{
			return null;
		}
		// Returns null once the left slot holds a magic charm. Otherwise it returns one entry
		// pointing at that slot with magicCharmIconSprite, showing where a magic charm would link.
		NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(Item.XIdx - 1), Item.YIdx));
		if (newItemOwnInstance != null && newItemOwnInstance.Charm is Charm_Magic)
		{
			return null;
		}
		return new CharmConnectionData[1]
		{
			new CharmConnectionData(magicCharmIconSprite, new Vector2Int(Item.XIdx - 1, Item.YIdx))
		};
	}

	public override int GetSubIconCount()
	{
		return 1;
	}

	public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
	{
		// Only owned instances with an avatar can resolve a neighbour, so previews get no
		// sub-icon.
		if (!isInstance)
		{
			return null;
		}
		if (!NetworkAvatar)
		{
			return null;
		}
		NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(pos.x - 1, pos.y));
		if (newItemOwnInstance != null && newItemOwnInstance.Charm is Charm_Magic charm_Magic)
		{
			return charm_Magic.ContainedMagic.icon;
		}
		return null;
	}

	public override Vector2 GetSubIconImageOffset(int index)
	{
		return new Vector2(4f, -4f);
	}

	public override bool Weaved()
	{
		return true;
	}
}
