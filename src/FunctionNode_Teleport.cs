/*
 * Declares a teleport node with an obj avatar port and a floorSpawnPointID field. DoSomething runs
 * only the base step, and MoveNext follows the to port.
 */
using System.Linq;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/Teleport", 700)]
public class FunctionNode_Teleport : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public UnitAvatar obj;

    public string floorSpawnPointID = "";

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
