/*
 * Charm that strengthens the frostbite debuff whenever the owner applies it, amplifying the debuff
 * by a per-level move speed percent.
 */
using UnityEngine;

public class Charm_SnowNeckless : Charm_StatusInstance
{
    public int[] moveSpeedByLevel = { 10, 20, 30 };

    public CharacterDebuff frostbiteDebuffPrefab;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;

        if (!showAllLevel)
        {
            value = moveSpeedByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() + "%";
        }
        else
        {
            value = moveSpeedByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "%→" + moveSpeedByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "%";
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("SPEED", value, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        // The handler stays subscribed for the whole connection, so it checks the owner's death
        // and IsEffectEnabled itself.
        NetworkAvatar.OnAddedDebuffOnTarget += OnAddedDebuffOnTarget;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        NetworkAvatar.OnAddedDebuffOnTarget -= OnAddedDebuffOnTarget;
    }

    private void OnAddedDebuffOnTarget(CharacterDebuff debuff, string id)
    {
        if (NetworkAvatar.IsDead)
            return;

        if (!IsEffectEnabled)
            return;

        // Only debuffs whose id equals the frostbite prefab's ID are amplified. With no prefab
        // assigned, nothing is.
        if (frostbiteDebuffPrefab == null || frostbiteDebuffPrefab.ID != id)
            return;

        // The array is indexed directly, so CurrentLevelToIdx must stay below its three entries.
        debuff.Amplify(moveSpeedByLevel[CurrentLevelToIdx()]);
    }
}
