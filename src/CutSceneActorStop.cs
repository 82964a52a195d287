using System.Collections;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 배우/컷씬 배우 정지", 1000)]
public class CutSceneActorStop : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata cutSceneActor;
    
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;
    #region Main
    public override IEnumerator DoMicroEvent() {
        var target = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        if(target == null) yield break;
        if(target.TryGetComponent<UnitAvatar>(out var avatar)) {
            // Check if it is a player first to ensure player steering context is turned off
            var player = avatar.GetComponent<PlayerLocalDataStorage>();
            // Players are stopped through PlayerLocalDataStorage, which drives their steering;
            // plain avatars are stopped directly.
            if (player) {
                player.Stop();
            } 
            else {
                avatar.Stop();
            }
        } else {
            // An actor without a UnitAvatar waits one frame and does nothing else.
            yield return null;
        }
    }
    #endregion;


    #region OtherMethods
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
