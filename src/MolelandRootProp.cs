/*
 * Changes the scene once the related boss is recorded as cleared, meaning the saved "BossCleared_"
 * counter for its asset name is above zero. Each listed renderer gets its replacement sprite, and
 * each listed object is set to its stored active state. The check runs only once, in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class MolelandRootProp : MonoBehaviour
{
	[System.Serializable]
	public struct ObjectActiveChangeData
	{
		public GameObject gameObject;
		public bool isActive;
	}
	[System.Serializable]
	public struct TransformData
	{
		public SpriteRenderer renderer;
		public Sprite transformSprite;
	}
	public List<TransformData>	transformDatas			= new List<TransformData>();
	public List<ObjectActiveChangeData> objectActiveChangeDatas	= new List<ObjectActiveChangeData>();
	public SocialIDEntity		relatedBossSocialID;

	private void Start()
	{
		if(0 < SaveManager.Current.GetInt("BossCleared_" + relatedBossSocialID.name))
		{
			foreach(TransformData transformData in transformDatas)
			{
				transformData.renderer.sprite = transformData.transformSprite;
			}
			foreach(ObjectActiveChangeData objectActiveChangeData in objectActiveChangeDatas)
			{
				// isActive can hide objects as well as show them.
				objectActiveChangeData.gameObject.SetActive(objectActiveChangeData.isActive);
			}
		}
	}
}
