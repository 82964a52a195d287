/*
 * Calls the method named by methodName through Unity's SendMessage on every component of the graph
 * owner's GameObject, then continues along to; with no receiver, SendMessage by default logs an
 * error.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeWidth(250)]
[Node.NodeTint("#2213CC")]
[CreateNodeMenu("Function/함수 실행", 700)]
public class FunctionNode_CallMethod : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty to;

    public string methodName = "";

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        Parent.Self.SendMessage(methodName);
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
