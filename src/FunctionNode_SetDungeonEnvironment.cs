/*
 * Changes a dungeon environment variable over the network. After the base step it reads the actor
 * from its port or field. If this client owns that avatar, it sends id and value through
 * CmdSetDungeonEnvironment, then MoveNext follows the to port.
 */
using System.Collections;
using FMODUnity;
using Mirror;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/던전 환경변수 변경", 700)]
public class FunctionNode_SetDungeonEnvironment : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public UnitAvatar actor;

    public string id = "DungeonEnvironmentId";
    public int value = 1;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        var avatar = GetInputValue("actor", actor);
        // Mirror commands can only be sent by the owning client, so other peers skip the call.
        if(avatar && avatar.isOwned)
        {
            avatar.CmdSetDungeonEnvironment(id, value);
        }
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }


}
