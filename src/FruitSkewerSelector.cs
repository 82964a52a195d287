/*
 * Opens the fruit skewer panel for any actor unless it is already open.
 */
using UnityEngine;

public class FruitSkewerSelector : MonoBehaviour {
	public void OpenUI(GameObject actor) {
		if (UIManager.Instance.GetElement<UI_FruitSkewerPanel>().IsOpened) {
			return;
		}

		UIManager.Instance.GetElement<UI_FruitSkewerPanel>().Open();
	}
}
