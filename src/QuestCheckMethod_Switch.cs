/*
 * Polls the named switch on every update and completes the objective as soon as SwitchManager
 * reports it set.
 */
using UnityEngine;

public class QuestCheckMethod_Switch : QuestCheckMethod
{
    public string targetSwitch = "SwitchName";

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (SwitchManager.GetSwitch(targetSwitch))
        {
            Archive();
        }
    }
}
