/*
 * Gives the player avatar a shield, sized by level and stored under a fixed ID, each time it
 * enters a floor on the server. Enable subscribes to the floor-entry event only when the owner is
 * a PlayerAvatar. Disable unsubscribes, forgets the avatar and removes the shield by the same ID
 * it was added with.
 */
using UnityEngine;

public class Charm_BrokenMirror : Charm_StatusInstance
{
    /// <summary>
    /// Shield amount per level index: 5, then 12.
    /// </summary>
    public int[] shieldByLevel = new int[2] { 5, 12 };
    public string shieldId = "SHIELD_BROKENMIRROR";

    private PlayerAvatar playerAvatar;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string supplyStr = "";
        if (showAllLevel == false)
        {
            // "+0;-#" puts a sign on the value, e.g. 5 becomes "+5"; in the all-levels view only
            // the first value is signed, giving "+5→12".
            supplyStr = shieldByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            supplyStr = shieldByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" +
                shieldByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
        }

        Loc.KeywordValue[] values = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("SHIELD", supplyStr, GetPositiveColor(virtualLevelOffset))
        };

        return values;
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        playerAvatar = this.NetworkAvatar as PlayerAvatar;

        if (playerAvatar != null)
        {
            playerAvatar.OnEnteredFloorServerside += HandleEnterFloor;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (playerAvatar != null)
        {
            playerAvatar.OnEnteredFloorServerside -= HandleEnterFloor;
        }
        playerAvatar = null;

        NetworkAvatar.RemoveShield(shieldId);
    }


    private void HandleEnterFloor(string f)
    {
        // A dead avatar gains no shield on floor entry.
        if (NetworkAvatar.IsDead)
            return;

        NetworkAvatar.AddShield(shieldByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp), shieldId);
    }
}
