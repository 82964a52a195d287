/*
 * Sets a destiny switch when the conversation reaches this node, then continues along the to port.
 * DoSomething runs the base step first, then passes the switch name, the value and the notify flag
 * to SwitchManager.SetDestinySwitch.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/운명 개변", 700)]
public class FunctionNode_DestinyChange : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public string destinySwitchName = "";
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public bool destinySwitchValue = true;
    public bool notify = false;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        // GetInputValue returns the connected port's value, or the field value when the port is
        // unconnected, so the name and value can come from the graph or from the inspector.
        SwitchManager.SetDestinySwitch(GetInputValue("destinySwitchName",destinySwitchName), GetInputValue("destinySwitchValue",destinySwitchValue),notify);
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
