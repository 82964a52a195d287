/*
 * Adds a per-level amount to the avatar's invincibleTime while the effect is enabled and subtracts
 * the same amount on disable. A level change removes the old level's amount and adds the new
 * one's, so enable, level update and disable calls must stay paired for the total to stay
 * consistent.
 */
using UnityEngine;

public class Charm_HitInvincible : Charm_Basic
{
    public float[] addTimeByLevel = new float[] { 0.3f, 0.8f, 1.5f };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string time;
        if (!showAllLevel)
            time = addTimeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0.#;-#.#");
        else
            time = addTimeByLevel.SafeRandomAccess(0).ToString("+0.#;-#.#") + "→" + addTimeByLevel.SafeRandomAccess(maxLevel).ToString();
        return new[] { new Loc.KeywordValue("TIME", time, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.invincibleTime += addTimeByLevel.SafeRandomAccess(CurrentLevelToIdx());
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.invincibleTime -= addTimeByLevel.SafeRandomAccess(CurrentLevelToIdx());
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        NetworkAvatar.invincibleTime -= addTimeByLevel.SafeRandomAccess(LevelToIdx(oldLevel));
        NetworkAvatar.invincibleTime += addTimeByLevel.SafeRandomAccess(LevelToIdx(newLevel));
    }
}
