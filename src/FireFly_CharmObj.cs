/*
 * Follows a target unit and fades its light and sprite in over the timer; after Hide it fades them
 * out and destroys itself. Awake stores the configured intensity and alpha and sets both to zero,
 * and Update scales them by the timer ratio. Hide resets the ratio and captures the current
 * values, so the fade-out starts from wherever the fade-in had reached.
 */
using UnityEngine;

public class FireFly_CharmObj : MonoBehaviour {
	public Animator2D_Light lightAni;
	public Animator2D_SpriteRenderer spriteAni;
	public Transform body;
	public Timer turnOnTimer = new Timer(1);

	private bool isDestroy;
	private UnitAvatar target;
	private float savedLight;
	private float savedAlpha;

	public void SetTarget(UnitAvatar target) {
		this.target = target;
	}

	private void Awake() {
		savedLight = lightAni.light2D.intensity;
		lightAni.light2D.intensity = 0;
		Color color = spriteAni.spriteRenderer.color;
		savedAlpha = color.a;
		color.a = 0;
		spriteAni.spriteRenderer.color = color;
	}

	private void Update() {
		// Until SetTarget is called nothing moves or fades, and without a target the fade-out
		// never reaches the Destroy call.
		if (target == null) {
			return;
		}

		transform.position = target.transform.position + Vector3.down * 0.0001f;
		body.localPosition = new Vector3(0, target.TopdownRigidbody.YPosition);

		if (!turnOnTimer.Check()) {
			turnOnTimer.AddTimer(Time.deltaTime);
		}

		if (!isDestroy) {
			lightAni.light2D.intensity = turnOnTimer.Ratio * savedLight;

			Color color = spriteAni.spriteRenderer.color;
			color.a = turnOnTimer.Ratio * savedAlpha;
			spriteAni.spriteRenderer.color = color;
		} else {
			lightAni.light2D.intensity = (1 - turnOnTimer.Ratio) * savedLight;

			Color color = spriteAni.spriteRenderer.color;
			color.a = (1 - turnOnTimer.Ratio) * savedAlpha;
			spriteAni.spriteRenderer.color = color;

			if (turnOnTimer.Check()) {
				Destroy(gameObject);
			}
		}
	}

	public void Hide() {
		isDestroy = true;
		turnOnTimer.Ratio = 0;

		savedLight = lightAni.light2D.intensity;
		savedAlpha = spriteAni.spriteRenderer.color.a;
	}
}
