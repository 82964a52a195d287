/*
 * Stops the background music through SoundManager, waits one frame, then continues to the node on
 * the to port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 사운드/컷씬 BGM 끄기", 1000)]
public class CutSceneBGMNode : CutSceneNode {

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;

    #region Main
    public override IEnumerator DoMicroEvent() {
        SoundManager.Instance.StopBGM();
        yield return null;
    }
    #endregion;


    #region OtherMethods
    /// <summary>
    /// Returns the linked CutSceneNode, or null when the to port is unconnected.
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
