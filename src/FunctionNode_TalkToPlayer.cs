/*
 * Makes the conversation owner start talking to the observed player once the player comes close.
 * The node is skipped while a talking panel is open or when the observer is not on the server.
 * Otherwise it checks the distance between the observer and Parent.Self's avatar every 0.2 seconds
 * and calls Parent.Self.Talk with the observer once that distance is 4 units or less.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/플레이어에게 말 걸기", 700)]
public class FunctionNode_TalkToPlayer : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        if (Parent.CurrentTalkingPanel)
        {
            Debug.LogError("대화 중에는 이 노드가 무시됩니다.");
            yield break;
        }

        if (!GameCamera.Instance || !GameCamera.Instance.Observer || GameCamera.Instance.Observer.isServer == false)
            yield break;

        Vector3 dist;

        // A player 6 units away keeps the loop waiting in 0.2 s rounds until they close in; at 4
        // units or less the loop ends on the same frame.
        while (true)
        {
            dist = GameCamera.Instance.Observer.transform.position - Parent.Self.Avatar.transform.position;

            if (dist.magnitude > 4f)
            {
                yield return new WaitForSeconds(0.2f);
            }
            else break;
        }

        Parent.Self.Talk(GameCamera.Instance.Observer);
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
