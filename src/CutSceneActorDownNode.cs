/*
 * Knocks a cutscene actor down by starting its avatar's hit feedback for customTime, then hands
 * control to the node on the to port. An actor without a UnitAvatar only waits one frame.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 배우/컷씬 배우 쓰러짐", 1000)]
public class CutSceneActorDownNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata cutSceneActor;
    
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;
    
    /// <summary>
    /// Passed as the third argument of StartHitFeedback.
    /// </summary>
    public float customTime = 999f;

    #region Main
    public override IEnumerator DoMicroEvent() {
        var target = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        // An unconnected actor input gives null here, and the step is skipped.
        if(target == null) yield break;
        if(target.TryGetComponent<UnitAvatar>(out var avatar)) {
            avatar.StartHitFeedback(999, 0, customTime);
        } else {
            yield return null;
        }
    }
    #endregion;


    #region OtherMethods
    /// <summary>
    /// Returns the node on the other end of the single to connection, or null when nothing is
    /// connected or that node is not a CutSceneNode.
    /// </summary>
    public override CutSceneNode MoveNext() { // UpdateNode를 대체하는 함수
        var connectedPort = GetOutputPort("to").Connection;

        // 연결된 노드가 있으면 해당 노드 호출
        if (connectedPort != null) {
            return connectedPort.node as CutSceneNode;
        }

        return null;
    }
    #endregion;
}
