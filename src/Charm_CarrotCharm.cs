/*
 * Raises the owner's maximum HP and MP by per-level amounts while the charm is active, and shows a
 * carrot heart on the owner's HP bar. Enabling adds the current level's amounts, and disabling
 * takes the same amounts back. A level change swaps the old amounts for the new ones. The totals
 * stay consistent only while every change goes through these three methods.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_CarrotCharm : Charm_Basic
{
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.AddMaxHp(addHpByLevel[CurrentLevelToIdx()], true);
        NetworkAvatar.AddMaxMp(addMpByLevel[CurrentLevelToIdx()]);

        TargetSetCarrotUI(NetworkAvatar.connectionToClient, true);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        // This reads the current level again. The amount removed equals what enabling added,
        // provided every level change went through OnUpdatedLevel.
        NetworkAvatar.AddMaxHp(-addHpByLevel[CurrentLevelToIdx()], true);
        NetworkAvatar.AddMaxMp(-addMpByLevel[CurrentLevelToIdx()]);

        TargetSetCarrotUI(NetworkAvatar.connectionToClient, false);
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // The old bonus is removed before the new one is added. Going from index 0 to 1 gives -5
        // then +10, a net +5 HP and +5 MP.
        NetworkAvatar.AddMaxHp(-addHpByLevel[LevelToIdx(oldLevel)], true);
        NetworkAvatar.AddMaxMp(-addMpByLevel[LevelToIdx(oldLevel)]);

        NetworkAvatar.AddMaxHp(addHpByLevel[LevelToIdx(newLevel)], true);
        NetworkAvatar.AddMaxMp(addMpByLevel[LevelToIdx(newLevel)]);
    }

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string hp;

        if (!showAllLevel)
            hp = addHpByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            hp = addHpByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addHpByLevel.SafeRandomAccess(maxLevel).ToString();

        string mp;

        if (!showAllLevel)
            mp = addMpByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            mp = addMpByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + addMpByLevel.SafeRandomAccess(maxLevel).ToString();

        return new KeywordValue[]
        {
            new KeywordValue("HP", hp, GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("MP", mp, GetPositiveColor(virtualLevelOffset))
        };
    }

    #region Server
    #endregion

    #region Client
    #endregion

    #region Command
    #endregion

    #region RPC
    #endregion

    #region Target RPC
    /// <summary>
    /// Runs only on the client that owns the given connection, so only that player's HP bar shows
    /// or hides the carrot heart.
    /// </summary>
    [TargetRpc]
    public void TargetSetCarrotUI(NetworkConnectionToClient conn, bool value)
    {
        UIManager.Instance.GetElement<UI_HPBar>().SetCarrotHeart(value);
    }
    #endregion

    /// <summary>
    /// The effect methods index these arrays directly, so each array needs an entry for every level
    /// index or the lookup throws.
    /// </summary>
    public int[] addHpByLevel = new int[] { 5, 10, 15, 20 };
    public int[] addMpByLevel = new int[] { 5, 10, 15, 20 };
}
