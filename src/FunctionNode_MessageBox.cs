/*
 * Shows a yes/no message box and branches on the answer. DoSomething opens the box and yields
 * every frame until a callback clears waitingForResponse. The callbacks also store the choice in
 * yesSelected, which MoveNext reads to pick the yesNode or noNode port, so MoveNext must run only
 * after DoSomething has finished.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#FF6B35")]
[Node.CreateNodeMenu("Function/MessageBox", 600)]
[Node.NodeWidth(320)]
public class FunctionNode_MessageBox : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;

    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty yesNode;

    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty noNode;

    public LocalizedString message = new LocalizedString("");

    public bool negative = false;

    /// <summary>
    /// Both flags are reset at the start of every run, so a node reused in a later pass does not
    /// keep an old answer.
    /// </summary>
    bool waitingForResponse = false;
    bool yesSelected = false;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // 대기 상태 초기화
        waitingForResponse = true;
        yesSelected = false;

        // UI 표시
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(message.ToString(),
        onYes: () =>
        {
            yesSelected = true;
            waitingForResponse = false;
        },
        onNo: () =>
        {
            yesSelected = false;
            waitingForResponse = false;
        },negative);

        // 사용자 응답 대기
        while (waitingForResponse)
        {
            yield return null;
        }
    }

    public override ConversationNode MoveNext()
    {
        if (yesSelected)
        {
            // The null-conditional makes an unconnected branch return null instead of throwing.
            return GetOutputPort("yesNode").Connection?.node as ConversationNode;
        }
        else
        {
            return GetOutputPort("noNode").Connection?.node as ConversationNode;
        }
    }
}
