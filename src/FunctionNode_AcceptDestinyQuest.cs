/*
 * Gives a destiny quest to a unit when the flow reaches it. The acceptor comes from the connected
 * input, or from the field when unconnected; if a quest entity and an acceptor with a
 * QuestController both exist, a fresh quest instance is generated and accepted, otherwise the step
 * does nothing. MoveNext follows the single to link.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 운명 퀘스트 수락 노드
/// </summary>
[CreateNodeMenu("Function/운명 퀘스트 받기", 700)]
[Node.NodeTint("#2213CC")]
public class FunctionNode_AcceptDestinyQuest : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Override)]
    public UnitAvatar questAcceptor;

    [Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty to;

    public DestinyQuestEntity destinyQuestEntity;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        UnitAvatar acceptor = GetInputValue("questAcceptor", this.questAcceptor);

        if(destinyQuestEntity && acceptor)
        {
            QuestController qController = acceptor.GetComponent<QuestController>();

            if(qController)
            {
                var q = QuestDatabase.GenerateQuestInstance(destinyQuestEntity, null);

                qController.AcceptQuest(q);
            }
        }
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
