/*
 * Shows an emoji above a cutscene actor, then holds the graph for waitTime seconds before moving
 * on through the to port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 배우/컷씬 배우 이모지", 1000)]
public class CutSceneActorEmojiNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata actor;

    public UnitAvatar.EEmoji emoji;
    
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;

    public float waitTime = 0.5f;

    #region Main
    public override IEnumerator DoMicroEvent() {
        var target = GetInputValue<TopdownActorRenderingMetadata>("actor");
        // Uses the UnityEngine.Object truth test, so a missing or destroyed actor skips the emoji,
        // but the wait below still runs.
        if(target && target.TryGetComponent<UnitAvatar>(out var avatar)) {
            avatar.CreateEmoji(emoji);
        }
        yield return new WaitForSeconds(waitTime);
    }
    #endregion;


    #region OtherMethods
    /// <summary>
    /// Follows the single to connection; yields null when it is unconnected.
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
