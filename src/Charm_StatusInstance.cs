using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A charm whose effect is a set of statuses on its owner: while the effect is enabled, each
/// entry applies its status with the value of the charm's current level, and a level change
/// re-applies them with the new values. The tooltip gets one keyword per status id.
/// </summary>
public class Charm_StatusInstance : Charm_Basic
{
    [Serializable]
    public class StatusByLevel
    {
        public string id = "DEFENSE";

        /// <summary>
        /// Indexed by the level index (LevelToIdx); a level past the end uses the last value.
        /// </summary>
        public int[] valueByLevel = new int[0];

        public int GetValue(int levelIdx)
        {
            if (valueByLevel == null || valueByLevel.Length == 0) return 0;
            return valueByLevel[Mathf.Clamp(levelIdx, 0, valueByLevel.Length - 1)];
        }
    }

    [Header("Status")]
    public StatusByLevel[] statuses = new StatusByLevel[0];

    private readonly List<StatusInstance> appliedStatuses = new List<StatusInstance>();

    /// <summary>
    /// Added to the level index the statuses are read at (an enhanced charm reads a higher level).
    /// </summary>
    protected int statusLevelBonus;

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        ApplyStatuses(CurrentLevelToIdx());
    }

    protected override void OnDisabledEffect()
    {
        RemoveStatuses();
        base.OnDisabledEffect();
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        if (IsEffectEnabled)
        {
            RemoveStatuses();
            ApplyStatuses(LevelToIdx(newLevel));
        }
    }

    /// <summary>
    /// Re-applies the statuses at the current level, for a changed level bonus.
    /// </summary>
    protected void RefreshStatuses()
    {
        if (!IsEffectEnabled) return;

        RemoveStatuses();
        ApplyStatuses(CurrentLevelToIdx());
    }

    private void ApplyStatuses(int levelIdx)
    {
        if (!NetworkAvatar) return;

        levelIdx += statusLevelBonus;

        foreach (var status in statuses)
        {
            if (status == null || string.IsNullOrEmpty(status.id)) continue;

            StatusInstance instance = StatusDatabase.CreateStatusEntity(status.id, status.GetValue(levelIdx));
            instance.SetTarget(NetworkAvatar);
            instance.ApplyStatus(true);
            appliedStatuses.Add(instance);
        }
    }

    private void RemoveStatuses()
    {
        foreach (var instance in appliedStatuses)
        {
            instance.RemoveStatus();
            instance.ClearTarget();
        }
        appliedStatuses.Clear();
    }

    /// <summary>
    /// One keyword per status id: the value at the level, or "first→last" for all levels.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        if (statuses == null || statuses.Length == 0) return null;

        var keywords = new List<Loc.KeywordValue>();
        foreach (var status in statuses)
        {
            if (status == null || string.IsNullOrEmpty(status.id)) continue;

            string text;
            if (!showAllLevel)
            {
                text = status.GetValue(LevelToIdx(level)).ToString("+0;-0");
            }
            else
            {
                text = status.GetValue(0).ToString("+0;-0") + "→" + status.GetValue(maxLevel).ToString("0");
            }
            keywords.Add(new Loc.KeywordValue(status.id, text, GetPositiveColor(virtualLevelOffset)));
        }
        return keywords.ToArray();
    }
}
