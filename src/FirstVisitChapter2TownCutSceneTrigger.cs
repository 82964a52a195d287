/*
 * Once the cutscene player is playable and a 0.3-second delay has passed, plays the cutscene if
 * the save flag is set, clearing the flag first so it plays only once per save.
 */
using UnityEngine;

[RequireComponent(typeof(CutScenePlayer))]
public class FirstVisitChapter2TownCutSceneTrigger : MonoBehaviour {
	public CutScenePlayer cutScenePlayer;
	public Timer delayTimer = new Timer(0.3f);
	private void LateUpdate() {
		if (!cutScenePlayer.IsPlayable) {
			return;
		}

		if (delayTimer.Update(Time.deltaTime)) {
			if (SaveManager.Current.GetBool("FirstVisitChapter2Town")) {
				SaveManager.Current.SetBool("FirstVisitChapter2Town", false);
				cutScenePlayer.PlayCutScene();
			}
		}
	}
}
