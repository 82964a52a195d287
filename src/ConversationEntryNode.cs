/*
 * Starting node of a conversation graph, limited to one per graph; it logs once its base step
 * yields, then MoveNext follows its single to link.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("Start Role : Conversation", 999)]
[Node.DisallowMultipleNodes]
public class ConversationEntryNode : ConversationNode
{
    [Node.Output(connectionType = ConnectionType.Override)] public ConversationEmpty to;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        Debug.Log("대화 시작 노드");
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
