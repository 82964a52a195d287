/*
 * Cut-scene step that sets the named destiny switch to switchValue through SwitchManager and
 * passes the notify flag along. It then waits one frame and hands control to the node on its "to"
 * port.
 */
using System.Collections;
using System.Collections.Generic;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 운명 개변")]
public class CutSceneSetDestinySwitchNode : CutSceneNode
{
    public bool notify = false;

    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public string switchName = "";
    public bool switchValue = true;

    public override IEnumerator DoMicroEvent()
    {
        SwitchManager.SetDestinySwitch(switchName, switchValue, notify);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
