/*
 * Destroys the GameObject of the Transform supplied on the propToDestroy input. It ends without
 * waiting, so MoveNext can continue in the same frame.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 프롭 파괴(Destroy)", 1000)]
public class CutSceneDestroyPropNode : CutSceneNode
{
    #region Inspector Variables

    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public Transform propToDestroy;
    
    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;

    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    #endregion

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        Transform prop = GetInputValue("propToDestroy", (Transform)null);
        
        // An unresolved or already destroyed prop ends the node quietly.
        if (!prop)
            yield break;
        // Destroy the GameObject
        Destroy(prop.gameObject);

        // Unity's Destroy takes effect at the end of the frame, so the object is still present for
        // the rest of this frame.
        yield break;
        
    }
    
    
    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }
    #endregion
}
