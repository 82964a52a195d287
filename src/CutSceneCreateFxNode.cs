/*
 * Spawns an effect prefab at a cut-scene actor's position, optionally offset and mirrored, and
 * records the instance for downstream nodes. DoMicroEvent resolves the fxPosition input and picks
 * a parent: the actor itself, or the floor object matching a player's current floor. It then
 * instantiates, flips, reparents and stores the transform in fxInstance. GetValue returns that
 * transform on any output port.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 이펙트 생성 이벤트
/// </summary>
[CreateNodeMenu("컷씬 FX/컷씬 FX 생성", 1000)]
public class CutSceneCreateFxNode : CutSceneNode
{
	/// <summary>
	/// 생성할 Particle System 혹은 VFX Component
	/// </summary>
    public GameObject fxPrefab;
    
    /// <summary>
    /// 25.08.18 똑바로 서있는 캐릭터 Side 스프라이트를 반전시키는 옵션
    /// </summary>
    public bool flipX;
    
    /// <summary>
    /// FX 생성 위치
    /// </summary>
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public TopdownActorRenderingMetadata fxPosition;
    
    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;

    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public float waitTime = 0.5f;

    public Vector3 offset = Vector3.zero;

    /// <summary>
    /// Set on each successful spawn, so it refers to the most recent instance. GetValue returns
    /// null while it is unset or destroyed.
    /// </summary>
    public Transform fxInstance;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        if (fxPrefab)
        {
            TopdownActorRenderingMetadata _position = GetInputValue<TopdownActorRenderingMetadata>("fxPosition", null);
            
            if (_position)
            {
                Vector3 _pos = _position.transform.position;
                Transform _parent = _position.transform;
                
                // PlayerAvatar 컴포넌트가 있으면 현재 층을 확인
                if (_position.TryGetComponent<PlayerAvatar>(out var playerAvatar))
                {
                    // 현재 층에 해당하는 FloorGenerator 찾기
                    foreach (var floorGenerator in FloorGenerator.FloorGenerators)
                    {
                        // For a player avatar, the effect is parented to the FloorGenerator whose
                        // guid matches the current floor. If none matches, it stays parented to
                        // the actor.
                        if (playerAvatar.currentFloorGuid == floorGenerator.guid)
                        {
                            _parent = floorGenerator.transform;
                            break;
                        }
                    }
                }
                
                // Instantiated in world space at the actor position plus offset before parenting,
                // so SetParent keeps that world position.
                GameObject _go = Instantiate(fxPrefab, _pos + offset, Quaternion.identity);
                
                // 25.08.18 이펙트 좌우 반전
                if(flipX && _go != null)
                {
                    Vector3 _scale = _go.transform.localScale;
                    // Negating x mirrors the effect; for example, a localScale of (1, 1, 1)
                    // becomes (-1, 1, 1).
                    _scale.x *= -1;
                    _go.transform.localScale = _scale;
                }
                

                //Parenting
                if (_parent != null) {
					_go.transform.SetParent(_parent);
				}
				
				//Assign Instance
				if(_go)
					fxInstance = _go.transform;
			}
		}

        // A zero or negative waitTime skips the wait, so the node finishes in the same frame.
        if (waitTime > 0f)
            yield return new WaitForSeconds(waitTime);
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }
    
    public override object GetValue(NodePort port)
    {
        if(fxInstance)
        {
            return fxInstance;
        }

        return null;
    }
	#endregion
	
}
