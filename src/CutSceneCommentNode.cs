/*
 * Holds an authoring note in a cut-scene graph. When reached, it waits one frame and then hands
 * control to the node connected to its "to" output.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 노드 작성 메모 이벤트 (무시됨)
/// </summary>
[CreateNodeMenu("컷씬 기타/메모", 1001)]
[NodeTint("#FFFFCC")]
public class CutSceneCommentNode : CutSceneNode
{
	[TextArea(3, 10)]
	public string comment = "";
	
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;

	[Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
	public CutSceneEmpty to;

	#region CutScene Logics

	public override IEnumerator DoMicroEvent()
	{
		yield return null;
	}

	public override CutSceneNode MoveNext()
	{
		// A missing connection, or a target that is not a CutSceneNode, yields null and ends the
		// chain here.
		NodePort port = GetOutputPort("to").Connection;
		if (port != null)
			return port.node as CutSceneNode;
		return null;
	}
	#endregion
}
