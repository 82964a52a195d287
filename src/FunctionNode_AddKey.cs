/*
 * Flow step holding a key string, a sprite image ID, a localized key name and an avatar input;
 * running it only waits out the base step, and MoveNext follows its single to link.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("Function/열쇠 획득", 700)]
[Node.NodeTint("#2213CC")]
public class FunctionNode_AddKey : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty to;

    public string key = "";
    public string keySpriteImageID = "DEFAULT";
    public LocalizedString keyName = new LocalizedString();

    [Input(typeConstraint = TypeConstraint.Strict)]
    public UnitAvatar avatar;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
