/*
 * Resolves actorID to a Transform. It tries, in order: the observed player for "PLAYER", then a
 * guid lookup, then a unit AI name, then the current cut scene's actors. It returns the first
 * match's transform, or null.
 */
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬에 사용되는 액터의 몸에 있는 트랜스폼을 얻어옴
/// </summary>
[CreateNodeMenu("Get/Get 컷씬 배우 포지션", 1000)]
[NodeTint("#DDDDDD")]
public class CutSceneGetActorPositionNode : Node
{
	public string actorID = "";
    public Transform positionTransform;
	
	public override object GetValue(NodePort port)
	{
		// If "PLAYER" has no observer yet, the id still falls through to the later lookups.
		if (actorID == "PLAYER")
		{
			if (GameCamera.Instance && GameCamera.Instance.Observer)
			{
				return GameCamera.Instance.Observer.transform;
			}
		}
		

		{
			TopdownActorRenderingMetadata _actor = SearchablePositionProp.FindActorByGuid(actorID);
			if (_actor)
				return _actor.transform;
		}

		{
			UnitAI_NewBasic _ai = UnitAI_NewBasic.FindByName(actorID);
			if(_ai)
				return _ai.transform;
		}


		if (CutScenePlayer.Current && CutScenePlayer.Current.CurrentActors != null)
		{
			var _actors = CutScenePlayer.Current.CurrentActors.GetActors();

			foreach (var actor in _actors)
			{
				if (actor.actorID == actorID)
					return actor.obj.transform;
			}
		}

		return null;
	}
}
