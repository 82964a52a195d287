/*
 * Keeps a list of floor names, but its update adds no check of its own to the base update.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestCheckMethod_IsNotInTheFloor : QuestCheckMethod
{
    public List<string> allowedFloorNames = new List<string>();

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
