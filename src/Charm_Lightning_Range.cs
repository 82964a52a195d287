/*
 * Supplies the RANGE keyword text for a status-instance charm from rangeByLevel. The enable,
 * disable and level-change overrides only defer to Charm_StatusInstance.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Charm_Lightning_Range : Charm_StatusInstance
{
    public float[] rangeByLevel = { 1f, 2f, 3f };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string rangeString;
        if (!showAllLevel)
        {
            int levelIdx = LevelToIdx(level);
            var value = rangeByLevel.SafeRandomAccess(levelIdx);
            // The format puts a plus sign on positive values and keeps one optional decimal: 1.5
            // gives "+1.5", 2 gives "+2" and zero gives "+0".
            rangeString = value.ToString("+0.#;-#.#");
        }
        else
        {
            // Only the first value gets a sign. The last uses "0.#", so with the defaults the text
            // reads like "+1→3".
            rangeString = rangeByLevel.SafeRandomAccess(0).ToString("+0.#;-#.#")
                            + "→" + rangeByLevel.SafeRandomAccess(maxLevel).ToString("0.#");
        }
        return new[] {
            new Loc.KeywordValue("RANGE", rangeString, GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
    }
}
