/*
 * Cut-scene step that ends the snare on the UnitAvatar of the input actor by calling
 * StopSnare(true), then pauses 0.1 s before continuing along the "to" port. This works only while
 * a Mirror server is active. On a client the node logs an error instead, and the cut scene still
 * advances.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 배우/속박 종료")]
public class CutSceneStopSnareNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public TopdownActorRenderingMetadata cutSceneActor;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        TopdownActorRenderingMetadata actor = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");

        // Without a connected actor nothing is released; the pause below still runs.
        if (actor && actor.TryGetComponent<UnitAvatar>(out var unit))
        {
            if (NetworkServer.active)
            {
                unit.StopSnare(true);
            }
            else
            {
                Debug.LogError("CutSceneStopSnareNode : Server Only");
            }
        }

        yield return new WaitForSeconds(0.1f);
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
