/*
 * Resolves actorID to an actor object for other nodes. It tries, in order: the observed player for
 * "PLAYER", a guid lookup, a unit AI found by name, then the running cut scene's actor list. It
 * returns the first match, or null if none matches.
 */
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬에 사용되는 액터를 얻어옴
/// </summary>
[CreateNodeMenu("Get/Get 컷씬 배우", 1000)]
[NodeTint("#DDDDDD")]
public class CutSceneGetActorNode : Node
{
	public string actorID = "";
	public TopdownActorRenderingMetadata actor;
	
	public override object GetValue(NodePort port)
	{
		if (actorID == "PLAYER")
		{
			if (GameCamera.Instance && GameCamera.Instance.Observer)
			{
				return GameCamera.Instance.Observer.TopdownActor;
			}
		}

		{
			TopdownActorRenderingMetadata _actor = SearchablePositionProp.FindActorByGuid(actorID);
			if (_actor)
				return _actor;
		}
		
		{
			UnitAI_NewBasic _ai = UnitAI_NewBasic.FindByName(actorID);
			if(_ai)
				return _ai.TopdownActor;
		}

		if (CutScenePlayer.Current && CutScenePlayer.Current.CurrentActors != null)
		{
			var _actors = CutScenePlayer.Current.CurrentActors.GetActors();

			foreach (var actor in _actors)
			{
				if (actor.actorID == actorID)
					return actor.obj;
			}
		}
		

		return null;
	}
}
