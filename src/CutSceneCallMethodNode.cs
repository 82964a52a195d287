/*
 * Calls a method by name on a cutscene actor's GameObject through Unity's SendMessage, waits one
 * frame, and continues through the to port. With no actor connected, nothing is called.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 배우/컷씬 배우의 함수 실행", 1000)]
public class CutSceneCallMethodNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata cutSceneActor;

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;
    
    public string methodName = "";

    #region Main
    public override IEnumerator DoMicroEvent() {
        var target = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        // SendMessage reaches every MonoBehaviour on the actor's GameObject that has a method
        // named methodName. With the default options, Unity logs an error when none has it.
        if(target) target.SendMessage(methodName);
        yield return null;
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
