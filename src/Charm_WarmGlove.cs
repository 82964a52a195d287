/*
 * Adds a level-based percentage to the avatar's ice damage against targets that carry a FROSTBITE
 * debuff. OnConnected subscribes a handler to the avatar's before-attack event and OnDisconnected
 * removes it. The handler changes the DamageInstance in place before the attack is applied.
 * BuildKeywords only formats the tooltip value and has no effect on the bonus.
 */
using UnityEngine;

public class Charm_WarmGlove : Charm_Basic
{
	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		// With showAllLevel the tooltip shows the first-to-max range, e.g. "10%→30%"; Clamp pins
		// out-of-range indices to the nearest end.
		if (showAllLevel)
		{
			text = string.Concat(new string[]
			{
				this.damageBonusByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString(),
				"%",
				"→",
				this.damageBonusByLevel.SafeRandomAccess(base.maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString(),
				"%"
			});
		}
		else
		{
			text = this.damageBonusByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() + "%";
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("DAMAGEBONUS", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		// Each connect must be matched by a disconnect, or the handler would run more than once
		// per attack.
		NetworkAvatar.OnAttackUnitBeforeOperation += this.OnAttackUnitBeforeOperation;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		NetworkAvatar.OnAttackUnitBeforeOperation -= this.OnAttackUnitBeforeOperation;
	}

	private void OnAttackUnitBeforeOperation(UnitAvatar target, DamageInstance damageInstance)
	{
		if (NetworkAvatar.IsDead)
		{
			return;
		}
		if (!base.IsEffectEnabled)
		{
			return;
		}
		if (!damageInstance.IsSameElementalType(EDamageElementalType.Ice))
		{
			return;
		}
		bool flag = false;
		// The truthiness test skips destroyed or null debuff entries; the scan stops at the first
		// FROSTBITE.
		foreach (CharacterDebuff characterDebuff in target.Debuffs)
		{
			if (characterDebuff && characterDebuff.ID == "FROSTBITE")
			{
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			return;
		}
		// Example: 50 ice damage at level index 1 (20%) becomes 50 + 50 * 20 / 100 = 60.
		damageInstance.damage += damageInstance.damage * (float)this.damageBonusByLevel[this.CurrentLevelToIdx()] / 100f;
	}

	public int[] damageBonusByLevel = new int[]
	{
		10,
		20,
		30
	};
}
