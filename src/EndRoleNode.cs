/*
 * Terminal step: it logs after its base yield, and MoveNext returns null, so no node follows it.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint(255, 0, 0)]
[CreateNodeMenu("End Role", 999)]
public class EndRoleNode : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict)] public ConversationEmpty from;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();
        Debug.Log("행동 종료");
    }

    public override ConversationNode MoveNext()
    {
        return null;
    }
}
