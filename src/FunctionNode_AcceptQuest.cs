/*
 * Gives a regular quest to a unit. The acceptor is the connected input's value or, when
 * unconnected, the serialized field; a QuestController on it receives a newly generated instance
 * of questEntity, and a missing entity, acceptor or controller skips the step silently. MoveNext
 * then follows to.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("Function/퀘스트 받기", 700)]
[Node.NodeTint("#2213CC")]
public class FunctionNode_AcceptQuest : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Override)]
    public UnitAvatar questAcceptor;

    [Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty to;

    public QuestEntity questEntity;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        UnitAvatar acceptor = GetInputValue("questAcceptor", this.questAcceptor);

        if(questEntity && acceptor)
        {
            QuestController qController = acceptor.GetComponent<QuestController>();

            if(qController)
            {
                var q = QuestDatabase.GenerateQuestInstance(questEntity, null);

                qController.AcceptQuest(q);
            }
        }
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
