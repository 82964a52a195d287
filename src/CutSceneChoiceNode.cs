using XNode;
using UnityEngine;

[Node.CreateNodeMenu("컷씬 선택지", 1000)]
public class CutSceneChoiceNode : CutSceneNode {
    /// <summary>
    /// Read with a default of true by the phase node; a false value is handed to the panel
    /// alongside the option.
    /// </summary>
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public bool active = true;
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneChoiceOutput fromSelector;

    public LocalizedString choiceName = new LocalizedString("");
    
    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty nextNode; // 이 출력값은 의미 없음. 대신 선택지 데이터의 Node가 중재자 역할을 함.
    
    public override CutSceneNode MoveNext() {
        var connectedPort = GetOutputPort("nextNode").Connection;
        // 연결된 노드가 있으면 해당 노드 호출
        if (connectedPort != null) {
            return connectedPort.node as CutSceneNode;
        }

        return null;
    }
}
