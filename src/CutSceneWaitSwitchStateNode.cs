/*
 * Cutscene node that blocks the graph until a named switch equals targetValue. isDestinySwitch
 * chooses whether the switch is read from the normal store or the destiny store. MoveNext then
 * continues along the "to" port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 Wait Switch State", 1000)]
public class CutSceneWaitSwitchStateNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    public string switchName = "";
    public bool targetValue = true;
    public bool isDestinySwitch = false;

    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    /// <summary>
    /// Seconds between polls; for example, 0.05 checks about twenty times a second while waiting.
    /// </summary>
    public float checkInterval = 0.05f;

    public override IEnumerator DoMicroEvent()
    {
        bool switchValue = false;

        // The do-while reads the switch before any wait, so a value that already matches passes
        // with only the final one-frame yield.
        do
        {
            if(isDestinySwitch)
            {
                switchValue = SwitchManager.GetDestinySwitch(switchName);
            }
            else
            {
                switchValue = SwitchManager.GetSwitch(switchName);
            }
            if (switchValue != targetValue)
            {
                yield return new WaitForSeconds(checkInterval);
            }
        }
        while (switchValue != targetValue);

        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var port = GetOutputPort("to").Connection;
        if (port != null)
        {
            var node = port.node as CutSceneNode;
            return node;
        }
        else
        {
            return null;
        }
    }
}
