/*
 * Turns a unit's aim toward a fixed offset from its own position, then continues along to.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("Function/지정 방향 조준", 700)]
[Node.NodeTint("#2213CC")]
public class FunctionNode_Aim : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty to;

    [Input(typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Override)]
    public UnitAvatar actor;

    public Vector3 direction = new Vector3(1f, 0f);

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // This local shadows the field; the field is only the fallback when the port is
        // unconnected.
        UnitAvatar actor = this.GetInputValue("actor", this.actor);
        
        if(actor)
        {
            // Direction is added to the position, so it acts as an offset: an actor at (3, 2, 0)
            // with the default (1, 0, 0) aims at (4, 2, 0).
            actor.Aim(actor.transform.position + direction);
        }
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
