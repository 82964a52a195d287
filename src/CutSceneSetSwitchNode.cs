/*
 * Cut-scene step that sets a named switch to switchValue through SwitchManager.SetSwitch and
 * yields one frame. It then returns the node connected to its "to" port as the next step.
 */
using System.Collections;
using System.Collections.Generic;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 스위치")]
public class CutSceneSetSwitchNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public string switchName = "";
    public bool switchValue = true;

    public override IEnumerator DoMicroEvent()
    {
        SwitchManager.SetSwitch(switchName, switchValue);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
