/*
 * Cutscene node that calls UnequipWeapon on the observed player's WeaponControllerSimple and
 * yields one frame. MoveNext then returns the node on the "to" port, or null to end the chain. The
 * observer must carry that component.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 플레이어/컷씬 플레이어 무기 제거", 1000), NodeWidth(360)]
public class CutSceneUnequipPlayerWeapon : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] 
    public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        GameCamera.Instance.Observer.GetComponent<WeaponControllerSimple>().UnequipWeapon();
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var port = GetOutputPort("to").Connection;
        if (port != null)
        {
            var node = port.node as CutSceneNode;
            return node;
        }
        else
        {
            return null;
        }
    }
}
