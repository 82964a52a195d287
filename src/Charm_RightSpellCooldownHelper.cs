/*
 * Speeds up cooldown recovery of a Charm_Magic in the inventory slot directly right of this charm,
 * by a per-level percentage. On every effect refresh, ClearMagic removes the previous boost and
 * SearchMagic reapplies it to whatever magic charm is now there. The boosted charm and exact
 * amount are remembered so the removal matches even after a level change. The connection and
 * sub-icon overrides read the same right slot to show either where a magic charm would link or the
 * icon of the magic it holds.
 */
using UnityEngine;

public class Charm_RightSpellCooldownHelper : Charm_Basic
{
	public int[] cooldownRecoveryByLevel = new int[3] { 30, 60, 100 };

	private Charm_Magic currentMagicCharm;

	private bool helperActivated;

	/// <summary>
	/// Amount actually added to currentMagicCharm.AdditionalcooldownRecoverySpeed, and 0 when
	/// inactive.
	/// </summary>
	private int helpPercent;

	public Sprite magicCharmIconSprite;

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		// Removing before re-adding keeps repeated refreshes from compounding the boost.
		ClearMagic();
		SearchMagic();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		ClearMagic();
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			// Shown with a sign, for example 30 → "+30", and the caller appends "%".
			value = cooldownRecoveryByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			value = cooldownRecoveryByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + cooldownRecoveryByLevel.SafeRandomAccess(maxLevel);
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
			// Only the right neighbour on the same row is examined.
			NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition((sbyte)(Item.XIdx + 1), Item.YIdx));
			if (newItemOwnInstance != null && newItemOwnInstance.Charm is Charm_Magic charm_Magic)
			{
				currentMagicCharm = charm_Magic;
				helperActivated = true;
				helpPercent = cooldownRecoveryByLevel.SafeRandomAccess(CurrentLevelToIdx());
				// For example, at level index 1 this adds 60 to the neighbour's recovery speed.
				currentMagicCharm.AdditionalcooldownRecoverySpeed += helpPercent;
			}
			// The ping happens on every enabled search, found or not.
			Inventory.UpdatePing(Item.Position);
		}
	}

	private void ClearMagic()
	{
		if (helperActivated)
		{
			helperActivated = false;
			currentMagicCharm.AdditionalcooldownRecoverySpeed -= helpPercent;
			helpPercent = 0;
			currentMagicCharm = null;
		}
	}

	public override CharmConnectionData[] GetConnectedCharmPositions()
	{
		if (!IsEffectEnabled)
		{
			return null;
		}
		// Returns null when disabled or when the right slot already holds a magic charm. Otherwise
		// it returns one entry marking that slot.
		NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(Item.XIdx + 1, Item.YIdx));
		if (newItemOwnInstance != null && newItemOwnInstance.Charm is Charm_Magic)
		{
			return null;
		}
		return new CharmConnectionData[1]
		{
			new CharmConnectionData(magicCharmIconSprite, new Vector2Int(Item.XIdx + 1, Item.YIdx))
		};
	}

	public override int GetSubIconCount()
	{
		return 1;
	}

	public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int idx)
	{
		if (!isInstance)
		{
			return null;
		}
		if (!NetworkAvatar)
		{
			return null;
		}
		// Uses the slot position passed in, not Item, so the icon follows the queried position.
		NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(pos.x + 1, pos.y));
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
