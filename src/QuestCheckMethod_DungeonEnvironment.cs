/*
 * Completes once a named dungeon environment value, read on every update, is equal or unequal to
 * compareValue, depending on compareOperation. A missing key reads as targetSwitchFallbackValue.
 * With the defaults, a missing "IsInDungeon" gives 0, so the Equal-to-1 test fails until the
 * dungeon sets the value to 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestCheckMethod_DungeonEnvironment : QuestCheckMethod
{
    public string targetSwitch = "IsInDungeon";
    public enum ECompareOperation
    {
        Equal, NotEqual
    }
    public ECompareOperation compareOperation = ECompareOperation.Equal;
    public int compareValue = 1;
    public int targetSwitchFallbackValue = 0;

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // While no DungeonManager exists, nothing is checked, and the objective waits.
        if (DungeonManager.Instance)
        {
            int targetSwitchValue = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault(targetSwitch, targetSwitchFallbackValue);

            bool success = false;
            if (compareOperation == ECompareOperation.Equal)
            {
                success = targetSwitchValue == compareValue;
            }
            else if (compareOperation == ECompareOperation.NotEqual)
            {
                success = !(targetSwitchValue == compareValue);
            }

            if (success)
            {
                Archive();
            }
        }
    }
}
