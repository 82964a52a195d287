/*
 * Cut-scene step that starts a snare on the UnitAvatar of the input actor, then pauses 0.1 s
 * before continuing along the "to" port. The snare is applied only while a Mirror server is
 * active. On a client the node logs an error instead, and the cut scene still moves on.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 배우/속박 시작")]
public class CutSceneStartSnareNode : CutSceneNode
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

        // Without a connected actor nothing is snared; the pause below still runs.
        if (actor && actor.TryGetComponent<UnitAvatar>(out var unit))
        {
            if (NetworkServer.active)
            {
                unit.StartSnare();
            }
            else
            {
                Debug.LogError("CutSceneStartSnareNode : Server Only");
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
