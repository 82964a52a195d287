/*
 * Cut-scene step that teleports the input actor to the position of the input Transform. Before the
 * move it stops the unit's running, and for a player it also stops the running countdown. On the
 * server it can also make the new spot the unit AI's first stay position. Actors without a
 * UnitAvatar are left where they are.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 배우/컷씬 배우 위치 변경")]
public class CutSceneSetActorPositionNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public TopdownActorRenderingMetadata cutSceneActor;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public Transform targetPosition;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public bool changeAIStayPosition = false;

    public override IEnumerator DoMicroEvent()
    {
        TopdownActorRenderingMetadata actor = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        Transform targetPos = GetInputValue<Transform>("targetPosition");

        if (actor && actor.TryGetComponent<UnitAvatar>(out var unitAvatar))
        {
            // Only the target can be missing here, because the actor was already checked; a
            // missing target ends the step without moving anything.
            if (!actor || !targetPos)
            {
                yield break;
            }
            unitAvatar.StopRun(true);
            if(unitAvatar.TryGetComponent<PlayerLocalDataStorage>(out var player))
            {
                player.StopRun(true);
                player.StopRunningCountdown();
            }
            unitAvatar.ReqSetPosition(targetPos.position, false);
            if(changeAIStayPosition && Mirror.NetworkServer.active && unitAvatar.TryGetComponent<UnitAI_NewBasic>(out var ai))
            {
                ai.SetFirstStayPosition(targetPos.position);
            }
        }
        else
        {
            // An actor without a UnitAvatar is not moved; the step only waits one frame.
            yield return null;
        }
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
