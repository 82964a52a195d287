/*
 * Unlocks a lore entry for the observed player. After the base step it looks up a LoreController
 * on the camera's Observer and passes the inspector-set loreEntity to ActivateLore, then MoveNext
 * follows the to port.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/로어 활성화", 700)]
public class FunctionNode_LoreActivate : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public LoreEntity loreEntity;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        LoreController lore = GameCamera.Instance.Observer.GetComponent<LoreController>();
        // If the observer has no LoreController, activation is skipped and the conversation still
        // moves on.
        if(lore)
        {
            lore.ActivateLore(loreEntity);
        }
        
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
