/*
 * Turns a named switch on or off. After the base step it reads switchValue from its port, falling
 * back to the field when the port is unconnected, and passes it with the inspector-set switchName
 * to SwitchManager.SetSwitch. MoveNext then follows the to port.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/스위치 켜기or끄기", 700)]
public class FunctionNode_SetSwitch : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public bool switchValue = true;
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public string switchName = "";

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        bool value = GetInputValue("switchValue",switchValue);
        SwitchManager.SetSwitch(switchName,value);
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
