/*
 * Opens the farm panel only when the interacting actor is the camera's observer; interactions from
 * any other actor do nothing.
 */
using UnityEngine;

public class FarmAbilityChange : MonoBehaviour {
	private Interactable interactable;

	private void Awake() {
		interactable = GetComponent<Interactable>();
		interactable.OnInteraction += HandleInteraction;
	}

	private void OnDestroy() {
		interactable.OnInteraction -= HandleInteraction;
	}

	private void HandleInteraction(GameObject actor) {
		if (actor == GameCamera.Instance.Observer.gameObject) {
			UIManager.Instance.GetElement<UI_FarmPanel>().Open();
		}
	}
}
