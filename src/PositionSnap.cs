/*
 * Transform helpers: one component mirrors its parent's local y, another snaps local x and y to a
 * grid every frame, in the editor too, and RectTransform extensions build world-space rects from
 * size, scale and center for overlap tests.
 */
using System;
using UnityEngine;

public class InvertLocalYPos : MonoBehaviour
{
	public Transform parent;
	
	void LateUpdate()
	{
		var posy = parent.transform.localPosition;
		// Parent y of -1.5 gives 3, while any positive parent y clamps to 0.
		posy.y = Mathf.Clamp(-posy.y * 2, 0, 999);
		transform.localPosition = posy;
	}
}

[ExecuteAlways]
public class PositionSnap : MonoBehaviour
{
	public float snap = 0.5f;
	void Update()
	{
		Vector3 v = transform.localPosition;
		// % keeps the sign, so values move toward zero: with snap 0.5, 1.7 becomes 1.5 and -1.7
		// becomes -1.5.
		Vector2 mod = new Vector2(v.x % snap, v.y % snap);
		v.x -= mod.x;  v.y -= mod.y;
		transform.localPosition = v;
	}
}

public static class RectTransformExtensions
{
	
	public static bool Overlaps(this RectTransform a, RectTransform b)
	{
		return a.WorldRect().Overlaps(b.WorldRect());
	}
	
	public static bool Overlaps(this RectTransform a, RectTransform b, bool allowInverse)
	{
		return a.WorldRect().Overlaps(b.WorldRect(), allowInverse);
	}

	public static Rect WorldRect(this RectTransform rectTransform)
	{
		Vector2 size = rectTransform.sizeDelta;
		var pivot = rectTransform.pivot;

		float scaleX = size.x * rectTransform.lossyScale.x;
		float scaleY = size.y * rectTransform.lossyScale.y;

		Vector3 worldCenter = rectTransform.TransformPoint(rectTransform.rect.center);
		
		float x = worldCenter.x - scaleX * 0.5f;
		float y = worldCenter.y - scaleY * 0.5f;

		return new Rect(x,y, scaleX, scaleY);
	}
}
