/*
 * Pans the conversation camera to a point offset from the speaker for a fixed time. GetFocusTarget
 * creates a temporary GameObject at Parent.Self's position plus cameraMovePos and returns it as
 * the focus. DoSomething waits waitTime seconds without running the base step, and MoveNext then
 * follows the to port.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/카메라 이동", 700)]
public class FunctionNode_MoveCamera : ConversationNode
{
    public float waitTime = 2f;
    public Vector2 cameraMovePos = new Vector2(0f,0f);

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    GameObject tempCameraTarget;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return new WaitForSeconds(waitTime);
    }

    public override Transform GetFocusTarget()
    {
        tempCameraTarget = new GameObject("TempCameraTarget");
        tempCameraTarget.transform.position = Parent.Self.transform.position + (Vector3)cameraMovePos;
        // The target outlives the wait by one second, for example 3 s with the default waitTime of
        // 2. Each call creates a new object and overwrites tempCameraTarget.
        Destroy(tempCameraTarget, waitTime + 1f);

        return tempCameraTarget.transform;
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
