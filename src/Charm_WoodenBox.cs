/*
 * While enabled, counts the charms in inventory slots 0–5 and adds count times the per-level
 * amount to fire, ice and lightning damage. Example: 3 charms at value 1 gives +3 to each. It
 * recounts on every server charm-effect refresh. applied and appliedLevel record exactly what was
 * added, so RemoveEffect subtracts the same amounts. It also holds a "BeltUi" custom stat at +1
 * while enabled.
 */
using Mirror;
using UnityEngine;

public class Charm_WoodenBox : Charm_Basic
{
	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		this.itemController = base.NetworkAvatar.GetComponent<ItemController>();
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		this.itemController = null;
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// RemoveEffect must come before the reapply because ApplyEffect returns early while
		// applied is nonzero; the previous count is reused at the new level.
		if (this.applied != 0)
		{
			int num = this.applied;
			this.RemoveEffect();
			this.ApplyEffect(newLevel, num);
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.Inventory.OnCharmEffectRefreshedForServer += this.CheckQuickSlot;
		this.CheckQuickSlot();
		// This +1 is paired with the -1 in OnDisabledEffect.
		NetworkAvatar.AddCustomStat("BeltUi", 1);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.Inventory.OnCharmEffectRefreshedForServer -= this.CheckQuickSlot;
		this.RemoveEffect();
		NetworkAvatar.AddCustomStat("BeltUi", -1);
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (showAllLevel)
		{
			text = this.apPerQuickSlotCharmByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + this.apPerQuickSlotCharmByLevel.SafeRandomAccess(base.maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = this.apPerQuickSlotCharmByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("AP", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	private void CheckQuickSlot()
	{
		// Any earlier bonus is removed first, so the recount replaces it instead of adding to it.
		this.RemoveEffect();
		int num = 0;
		// Without a cached ItemController (before connect or after disconnect), the count stays 0
		// and no bonus applies.
		if (this.itemController)
		{
			for (int i = 0; i < 6; i++)
			{
				NewItemOwnInstance itemOwnInstance = base.Inventory.FindItem(Inventory.IdxToPos(i));
				if (itemOwnInstance != null && itemOwnInstance.Entity.type == EItemType.Charm)
				{
					num++;
				}
			}
		}
		if (num > 0)
		{
			this.ApplyEffect(this.CurrentLevelToIdx(), num);
		}
	}

	private void ApplyEffect(int level, int applyCount)
	{
		// This guard keeps the bonus from being added twice; callers remove it first.
		if (this.applied != 0)
		{
			return;
		}
		if (applyCount <= 0)
		{
			return;
		}
		this.applied = applyCount;
		this.appliedLevel = this.LevelToIdx(level);
		NetworkAvatar.AddCustomStat(ECustomStat.FireDamage, this.apPerQuickSlotCharmByLevel[this.appliedLevel] * this.applied);
		NetworkAvatar.AddCustomStat(ECustomStat.IceDamage, this.apPerQuickSlotCharmByLevel[this.appliedLevel] * this.applied);
		NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, this.apPerQuickSlotCharmByLevel[this.appliedLevel] * this.applied);
	}

	private void RemoveEffect()
	{
		if (this.applied == 0)
		{
			return;
		}
		// Uses the stored appliedLevel and count, not the current ones, so removal exactly undoes
		// the last apply.
		NetworkAvatar.AddCustomStat(ECustomStat.FireDamage, -this.apPerQuickSlotCharmByLevel[this.appliedLevel] * this.applied);
		NetworkAvatar.AddCustomStat(ECustomStat.IceDamage, -this.apPerQuickSlotCharmByLevel[this.appliedLevel] * this.applied);
		NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, -this.apPerQuickSlotCharmByLevel[this.appliedLevel] * this.applied);
		this.applied = 0;
		// An appliedLevel of -1 together with applied 0 marks that no bonus is active.
		this.appliedLevel = -1;
	}

	private ItemController itemController;

	private int applied;

	public int[] apPerQuickSlotCharmByLevel = new int[]
	{
		1
	};

	private int appliedLevel = -1;
}
