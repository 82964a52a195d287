/*
 * Cut-scene step that activates or deactivates the GameObject of the actor wired into its input,
 * as the active flag says, then passes control along the "to" port.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 배우/컷씬 배우 SetActive")]
public class CutSceneSetActiveNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public TopdownActorRenderingMetadata cutSceneActor;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public bool active = true;

    public override IEnumerator DoMicroEvent()
    {
        TopdownActorRenderingMetadata actor = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        // With no actor connected the step ends at once, without the one-frame yield.
        if(actor == null)
        {
            yield break;
        }

        actor.gameObject.SetActive(active);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
