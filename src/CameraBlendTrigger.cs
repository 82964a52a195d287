using UnityEngine;

// Trigger to change blend mode in GameCamera.
public class CameraBlendTrigger : MonoBehaviour {
	// Blend mode that this trigger synchronizes.
	public CameraBlend blend;

	// Sets blend mode to camera after this time and reverts back after exit.
	public float blendTime = 4.0f;

	/// <summary>
	/// Edge flag: Update calls SetTrigger every frame, but the tracker is only called when this
	/// flips on enter or exit.
	/// </summary>
	bool triggered;
	Collider2D currentCollider2D;

	// Assigns current collider2D.
	void Awake() {
		currentCollider2D = GetComponent<Collider2D>();
	}
	
	// Attempts to set this trigger when inside trigger.
	void Update() {
		if (GameCamera.Instance == null || GameCamera.Instance.Observer == null) return;
		if (currentCollider2D.OverlapPoint(GameCamera.Instance.Observer.transform.position)) {
			SetTrigger(true, blendTime);
		} else {
			SetTrigger(false, blendTime);
		}
	}

	// Try to reset camera on disable.
	void OnDisable() {
		// Uses a short 0.1 second blend, not blendTime, and does nothing unless the trigger is
		// currently set.
		SetTrigger(false, 0.1f);
	}

	// Sets this trigger.
	void SetTrigger(bool value, float time) {
		if (!GameCamera.Instance || !GameCamera.Instance.targetTracker) return;

		// on enter
		if (value && !triggered) {
			triggered = true;
			GameCamera.Instance.targetTracker.SetBlendCamera(blend, time);
		}
		
		// on exit
		if (!value && triggered) {
			triggered = false;
			GameCamera.Instance.targetTracker.ClearBlendCamera(time);
		}
	}
}
