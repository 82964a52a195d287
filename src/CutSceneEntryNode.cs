/*
 * Marks the start of a cut-scene graph. It has only an output, at most one can exist per graph,
 * and MoveNext returns the node connected to "to" or null.
 */
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 시작 이벤트
/// </summary>
[CreateNodeMenu("Cut Scene Event", 1001)]
[DisallowMultipleNodes(1)]
public class CutSceneEntryNode : CutSceneNode
{
    #region Ancestor Node

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }

    //**next event will jump to
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;
	#endregion
}
