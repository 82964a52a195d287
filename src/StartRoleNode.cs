using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// Start of one role of an NPC: once the criteria input is true, the NPC walks the chain from
/// "to"; a runOnce role is played a single time, others repeat.
/// </summary>
[Node.NodeTint(0, 160, 0)]
[CreateNodeMenu("Start Role", 998)]
public class StartRoleNode : ConversationNode
{
    public string roleID = "NONAME";
    public bool runOnce = false;

    [Input(ShowBackingValue.Unconnected, ConnectionType.Override)] public bool criteria = true;
    [Node.Output(connectionType = ConnectionType.Override)] public ConversationEmpty to;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        Debug.Log("역할 시작 : " + roleID);
    }

    public override ConversationNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        return port != null ? port.node as ConversationNode : null;
    }
}
