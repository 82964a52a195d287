using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A deep cave companion in the ending scene. SitDown puts it in its sitting pose for good; it
/// can be called again and again.
/// </summary>
public class Unit_DeepCaveNpc : UnitAvatar
{
    [SyncVar] public bool isSitDown;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("ANY", "SIT", new FSMTransitionCriteria(() => isSitDown)));
        return list;
    }

    public void SitDown()
    {
        if (isSitDown)
        {
            return;
        }
        isSitDown = true;
        Stop();
    }
}
