/*
 * Cut-scene step that turns the input actor toward the configured direction, using the direction's
 * integer value as a horizontal offset. A player avatar turns by moving its aim object beside it,
 * other units are aimed only while a server is active, and actors without a UnitAvatar are flipped
 * through the sign of their x scale. Each of these cases then waits 0.1 s.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 배우/컷씬 배우 방향 변경")]
public class CutSceneSetDirectionNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public TopdownActorRenderingMetadata cutSceneActor;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public CutSceneDirection direction = CutSceneDirection.Right;

    public override IEnumerator DoMicroEvent()
    {
        TopdownActorRenderingMetadata actor = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        if (!actor)
        {
            yield break;
        }

        if (actor.TryGetComponent<UnitAvatar>(out var unitAvatar))
        {
            if(unitAvatar is PlayerAvatar playerAvatar)
            {
                // Places the aim object (int)direction units along x from the actor and 0.02 units
                // lower.
                playerAvatar.NetworkaimObject.transform.position = actor.transform.position + new Vector3(((int)direction), -0.02f, 0f);
            }
            else if (NetworkServer.active)
            {
                unitAvatar.ForceAimToPosition(actor.transform.position + new Vector3(((int)direction), 0f));
            }
        }
        else
        {
            var scale = actor.transform.localScale;
            // Keeps the magnitude of the scale and takes only its sign from the direction, so an x
            // scale of -2 with a positive direction becomes 2.
            scale.x = Mathf.Abs(scale.x) * Mathf.Sign((int)direction);
            actor.transform.localScale = scale;
        }
        yield return new WaitForSeconds(0.1f);
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
