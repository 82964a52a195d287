/*
 * Spawns an effect prefab as a child of the Transform on the fxPosition input, at that transform's
 * world position. It stores the instance in fxInstance, then waits waitTime seconds before
 * MoveNext follows "to".
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 이펙트 생성 이벤트
/// </summary>
[CreateNodeMenu("컷씬 FX/컷씬 FX 생성 Transform", 1000)]
public class CutSceneCreateFxTransformNode : CutSceneNode
{
	/// <summary>
	/// 생성할 Particle System 혹은 VFX Component
	/// </summary>
    public GameObject fxPrefab;
    
    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public Transform fxPosition;
    
    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;

    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public float waitTime = 0.5f;

    public Transform fxInstance;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        // With no prefab, nothing is spawned, but the wait below still runs.
        if (fxPrefab)
        {
            Transform _position = GetInputValue<Transform>("fxPosition", null);
            
            // Passing the parent to Instantiate places the effect at the parent's position and
            // attaches it in one step, so it follows the transform afterwards.
            GameObject _go = Instantiate(fxPrefab, _position.transform.position, Quaternion.identity, _position.transform);
            
            if (_go)
                fxInstance = _go.transform;
        }

        yield return new WaitForSeconds(waitTime);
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
