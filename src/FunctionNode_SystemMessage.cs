/*
 * Shows a localized system message. After the base step it converts message to a string and opens
 * the UI_SystemMessage element with it and 3f as the second argument. MoveNext then follows the to
 * port without waiting for the message.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/SystemMessage", 700)]
public class FunctionNode_SystemMessage : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public LocalizedString message = new LocalizedString("");

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        UIManager.Instance.GetElement<UI_SystemMessage>().Open(message.ToString(), 3f);
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
