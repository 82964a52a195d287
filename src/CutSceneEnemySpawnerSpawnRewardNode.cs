/*
 * Cut-scene step tied to an enemy spawner and a reward position. It reads both inputs, looks for
 * an EnemySpawner component on the spawner actor, then waits one frame before MoveNext follows the
 * "to" connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/에너미 스포너 보상 생성", 1000)]
public class CutSceneEnemySpawnerSpawnRewardNode : CutSceneNode
{
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public TopdownActorRenderingMetadata enemySpawner;
	
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public Transform rewardPosition;
	
    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;

    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;
    
    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
		// Without a fallback argument, an unconnected port yields the type default, which is null
		// for these references, rather than the inspector field's value.
		TopdownActorRenderingMetadata _enemySpawner = GetInputValue<TopdownActorRenderingMetadata>("enemySpawner");
		Transform _reward = GetInputValue<Transform>("rewardPosition");

		if (_enemySpawner)
		{
			_enemySpawner.TryGetComponent(out EnemySpawner _spawner);
		}
		
		yield return null;
		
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
