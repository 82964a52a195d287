/*
 * Cutscene node that pauses the graph for waitTime seconds of scaled Unity time. MoveNext then
 * returns the node wired to "to", or null when nothing is connected, which ends playback.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 Wait For Seconds", 1000)]
public class CutSceneWaitForSecondsNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] 
    public CutSceneEmpty to;

    public float waitTime = .5f;

    public override IEnumerator DoMicroEvent()
    {
        yield return new WaitForSeconds(waitTime);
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
