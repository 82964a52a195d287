/*
 * Fades the wall out while the camera observer stands higher in y than the wall and fades it back
 * in otherwise, with a full fade taking one second.
 */
using UnityEngine;

public class ExteriorWall : AreaProp {
	public SpriteRenderer spriteRenderer;

	private float currentAlpha = 1;

	private void Update() {
		float target = 1.0f;
		if (GameCamera.Instance.Observer && GameCamera.Instance.Observer.transform.position.y > transform.position.y) target = 0.0f;
		currentAlpha = Mathf.MoveTowards(currentAlpha, target, Time.deltaTime);
		spriteRenderer.color = new Color(1, 1, 1, currentAlpha);
	}
}
