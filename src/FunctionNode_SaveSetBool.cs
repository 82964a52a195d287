/*
 * Writes a boolean into the current save data. After the base step it reads the key and the value
 * from their ports, falling back to the inspector fields, and calls SaveManager.Current.SetBool,
 * then MoveNext follows the to port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/Save Set Boolk", 700)]
public class FunctionNode_SaveSetBool : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public string saveKey = "";
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] public bool saveValue = true;
    public bool notify = false;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // SaveManager.Save is not called here, unlike FunctionNode_SaveCurrentWeapon with callSave
        // set.
        SaveManager.Current.SetBool(GetInputValue("saveKey",saveKey), GetInputValue("saveValue", saveValue));
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
