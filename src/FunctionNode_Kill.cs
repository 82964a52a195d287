/*
 * Removes an avatar from the scene during a conversation. After the base step, the avatar from the
 * obj port or field is made to die and its GameObject is destroyed, then MoveNext follows the to
 * port.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/Kill Avatar", 700)]
public class FunctionNode_Kill : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public UnitAvatar obj;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        UnitAvatar avatar = GetInputValue("obj", obj);
        // Unity's null check also skips an avatar that was already destroyed; with no avatar the
        // node does nothing.
        if(avatar)
        {
            avatar.ForceDie();
            Destroy(avatar.gameObject);
        }
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
