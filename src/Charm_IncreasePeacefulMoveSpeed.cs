/*
 * Adds a move speed bonus per level, but only while the avatar is out of battle. OnUpdate polls
 * IsInBattle and uses peacefullMoveSpeedEnabled so the bonus is added once on leaving battle and
 * removed once on entering it. Nothing is applied on enable; the first update does that. Disabling
 * and level changes act only while the bonus is on.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class Charm_IncreasePeacefulMoveSpeed : Charm_Basic
{
    public float[] moveSpeedByLevel = { 0.1f, 0.3f };
    /// <summary>
    /// True while the bonus is in the multiplier; every removal path checks it first.
    /// </summary>
    bool peacefullMoveSpeedEnabled = false;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        if (showAllLevel == false) valueStr = (moveSpeedByLevel.SafeRandomAccess(LevelToIdx(level)) * 100).ToString("+0.#;-#.#");
        else valueStr = (moveSpeedByLevel.SafeRandomAccess(0) * 100).ToString("+0.#;-#.#") + "→" + (moveSpeedByLevel.SafeRandomAccess(maxLevel) * 100).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("MOVE_SPEED", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!NetworkAvatar.IsInBattle && !peacefullMoveSpeedEnabled)
        {
            peacefullMoveSpeedEnabled = true;
            // With the default table at index 1 this adds 0.3, so 1.0 becomes 1.3 until the next
            // battle.
            NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[CurrentLevelToIdx()];            
        }

        if (NetworkAvatar.IsInBattle && peacefullMoveSpeedEnabled)
        {
            peacefullMoveSpeedEnabled = false;
            NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[CurrentLevelToIdx()];
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if (peacefullMoveSpeedEnabled)
        {
            peacefullMoveSpeedEnabled = false;
            NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[CurrentLevelToIdx()];
        }
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        if (peacefullMoveSpeedEnabled == false)
            return;

        // Removes the old level's bonus, then adds the new one; going from index 0 to 1, the
        // multiplier goes 1.1, then 1.0, then 1.3.
        NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[LevelToIdx(oldLevel)];
        NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[LevelToIdx(newLevel)];
    }
}
