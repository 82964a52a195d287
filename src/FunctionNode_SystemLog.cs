/*
 * Writes a localized line to GameLogWriter. After the base step it converts logMessage to a string
 * and logs it in white, then MoveNext follows the to port.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/SystemLog", 700)]
public class FunctionNode_SystemLog : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public LocalizedString logMessage = new LocalizedString("");

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        GameLogWriter.Instance.WriteLog(logMessage.ToString(), Color.white);

    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
