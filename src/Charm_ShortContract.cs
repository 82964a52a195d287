/*
 * Charm that raises each follower's max HP by a per-level percent while its effect is enabled.
 * Every grant is recorded with its unit and the percent used, so removal subtracts exactly what
 * was added, even after a level change. Followers present at enable are granted at once, and later
 * ones are granted through the server-side follower events. A level change reverses every grant
 * and reapplies them at the new percent.
 */
using UnityEngine;
using System.Collections.Generic;

public class Charm_ShortContract : Charm_Basic
{
    private class ApplyHistory
    {
        public UnitAvatar Unit { get; }
        public int HPPercent { get; }

        public ApplyHistory(UnitAvatar unit, int hpPercent)
        {
            Unit = unit;
            HPPercent = hpPercent;
        }
    }

    public int[] hpPercentByLevel = { 20, 40, 60, 80, 100 };
    public GameObject fxPrefab;

    /// <summary>
    /// Holds at most one entry per unit, which AddMaxHP enforces. Clear and RemoveUnit undo grants
    /// from this list.
    /// </summary>
    private List<ApplyHistory> hpAdded = new List<ApplyHistory>();

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;

        if (!showAllLevel)
        {
            // Positive values get a plus sign, so 20 shows as +20.
            value = hpPercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#");
                    
        }
        else
        {
            value = (hpPercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#") + "→") + (hpPercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#")); ;
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("HP", value.ToString(), GetPositiveColor(virtualLevelOffset))
        };
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        foreach (var follower in NetworkAvatar.Followers)
        {
            AddMaxHP(follower);
        }

        NetworkAvatar.OnFollowerAddedServerside += OnFollowerAdded;
        NetworkAvatar.OnFollowerRemovedServerside += OnFollowerRemoved;
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        Clear();

        NetworkAvatar.OnFollowerAddedServerside -= OnFollowerAdded;
        NetworkAvatar.OnFollowerRemovedServerside -= OnFollowerRemoved;
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // Clearing first prevents AddMaxHP from skipping units that still hold the old-level
        // grant.
        Clear();

        foreach(var follower in NetworkAvatar.Followers)
        {
            AddMaxHP(follower);
        }
    }

    private void OnFollowerAdded(UnitAvatar follower)
    {
        AddMaxHP(follower);
    }
    private void OnFollowerRemoved(UnitAvatar follower)
    {
        RemoveUnit(follower);
    }

    private void AddMaxHP(UnitAvatar unit)
    {
        // A unit already in the history is skipped, so repeated enable or add events never stack
        // the bonus.
        foreach (var entry in hpAdded)
        {
            if (entry.Unit == unit)
                return;
        }

        int hpPercent = hpPercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);

        SpriteFx.Pool.Spawn(fxPrefab, unit.transform.position, null).SetBodyYPos(unit.TopdownActor.CenterYPos);
        unit.AddMaxHpPercent(hpPercent, true);

        hpAdded.Add(new ApplyHistory(unit, hpPercent));
    }
    private void RemoveUnit(UnitAvatar unit)
    {
        ApplyHistory history = null;
        foreach (var entry in hpAdded)
        {
            if (entry.Unit == unit)
            {
                history = entry;
                break;
            }
        }

        // Units that were never granted, such as followers added while the effect was off, are
        // ignored.
        if (history == null)
            return;

        unit.AddMaxHpPercent(-history.HPPercent, true);
        hpAdded.Remove(history);
    }

    public void Clear()
    {
        foreach (var history in hpAdded)
        {
            // Each unit loses the percent recorded for it, not the current level's value.
            history.Unit.AddMaxHpPercent(-history.HPPercent, true);
        }
        hpAdded.Clear();
    }
}
