/*
 * Cut-scene step that writes one boolean under a string key into the current save through
 * SaveManager. It then waits one frame and hands control to whichever node is wired to its "to"
 * port.
 */
using System.Collections;
using System.Collections.Generic;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 세이브 SetBool")]
public class CutSceneSaveSetBoolNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public string key = "";
    public bool value = true;

    public override IEnumerator DoMicroEvent()
    {
        SaveManager.Current.SetBool(key, value);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
