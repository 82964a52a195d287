/*
 * Takes an item out of an avatar's grid inventory. After the base step it reads the avatar from
 * the receive port or field and opens a GridInventory.Permission on its inventory. If HasItem
 * finds item, it force-removes the entry at the reported grid cell, then MoveNext follows the to
 * port.
 */
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/아이템 제거", 700)]
public class FunctionNode_RemoveItem : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public UnitAvatar receive;

    public ItemEntity item;




    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();    

        UnitAvatar avatar = GetInputValue("receive",receive);

        
        // Permission 객체를 using 블록 내에서 생성하여 자동으로 해제되도록 함
        using (new GridInventory.Permission(avatar.Inventory))
        {
            if (avatar.Inventory.HasItem(item, out var x, out var y, out var index))
            {
                // Only the single cell that HasItem reports is cleared, so each run removes at
                // most the entry at that one position.
                avatar.Inventory.ForceRemoveItem(x, y);
            }
        }
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
