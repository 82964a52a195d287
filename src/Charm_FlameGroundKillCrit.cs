/*
 * Gives the avatar a Critical stat bonus that grows with each kill made by elemental effect
 * damage, up to a cap set by the charm level. While enabled, the charm listens to the avatar's
 * kill event. Each counting kill swaps the old bonus for a recalculated one, and refreshes and
 * flashes a HUD entry. The synced kill count is never reset here, so re-enabling restores the
 * bonus from kills counted earlier.
 */
using Cysharp.Threading.Tasks;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FlameGroundKillCrit : Charm_Basic
{
	/// <summary>
	/// Counting kills made while enabled. It keeps rising past the cap, but only the capped part
	/// affects the bonus.
	/// </summary>
	[SyncVar]
	public int killCount;
	/// <summary>
	/// Exact amount currently added to the Critical stat, kept so that the same amount can be
	/// subtracted before recalculating or on disable.
	/// </summary>
	[SyncVar]
	public int addedCritical;
	[Header("Crit HUD")]
	public UI_EffectHUD_Basic critHUDPrefab;
	public string critHUD_ID;
	/// <summary>
	/// Cap on counted kills per level index. Clamp access makes levels past the last entry use 25.
	/// </summary>
	public int[] critLimitByLevel = new int[]
	{
		5,
		10,
		25
	};
	public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string item;
		if (!showAllLevel)
		{
			// "+0;-#" prints positives and zero with a plus sign, so 10 shows as "+10" and the
			// keyword reads "+10%".
			item = critLimitByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			item = critLimitByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + critLimitByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		return new KeywordValue[]
		{
			new KeywordValue("LIMIT", item + "%", GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		Debug.Log("Enabled");
		NetworkAvatar.OnKillUnit += HandleKillUnit;
		// Rebuilds the bonus from past kills, e.g. killCount 7 at level index 1 (cap 10) gives
		// min(7, 10) * 100 = 700.
		addedCritical = Mathf.Min(killCount, critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)) * 100;
		NetworkAvatar.AddCustomStat(ECustomStat.Critical, addedCritical);
		// The HUD appears only once a bonus exists, so a fresh charm with no kills shows nothing.
		if (addedCritical > 0 && critHUD_ID != null)
		{
			NetworkAvatar.CreateEffectHUD(critHUD_ID, GetCharmHUDID() + "_Crit");
			NetworkAvatar.SetEffectHUDValue(GetCharmHUDID() + "_Crit", critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp).ToString());
		}
	}
	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		Debug.Log("Disabled");
		NetworkAvatar.OnKillUnit -= HandleKillUnit;
		// Removes exactly what was added, then zeroes the field so a later disable cannot subtract
		// it twice.
		NetworkAvatar.AddCustomStat(ECustomStat.Critical, -addedCritical);
		addedCritical = 0;
		NetworkAvatar.DestroyEffectHUD(GetCharmHUDID() + "_Crit");
	}

	private void HandleKillUnit(UnitAvatar target, DamageInstance damage)
	{
		if (NetworkAvatar.IsDead)
		{
			return;
		}
		// Kills by any other damage type are ignored.
		if (damage.damageType == EDamageType.ElementalEffectDamage)
		{
			Debug.Log("먹구름 & 불길 둘 다");
			// The old bonus is taken off first, so the net stat change equals the difference. With
			// 10 kills at cap 10, another kill subtracts 1000 and adds 1000 again.
			NetworkAvatar.AddCustomStat(ECustomStat.Critical, -addedCritical);
			killCount++;
			addedCritical = Mathf.Min(killCount, critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)) * 100;
			NetworkAvatar.AddCustomStat(ECustomStat.Critical, addedCritical);
			if (addedCritical > 0)
			{
				string text = GetCharmHUDID() + "_Crit";
				NetworkAvatar.CreateEffectHUD(critHUD_ID, text);
				NetworkAvatar.SetEffectHUDValue(text, critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp).ToString());
				NetworkAvatar.SetEffectHUDFlash(text);
			}
		}
	}
}
