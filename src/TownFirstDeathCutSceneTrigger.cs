/*
 * Once the 0.3 delay timer reports ready, checks the current save's FirstDeathCutScene flag each
 * LateUpdate. When the flag is set, it clears the flag and activates cutSceneObject, so one set
 * flag plays the cutscene once.
 */
using UnityEngine;

public class TownFirstDeathCutSceneTrigger : MonoBehaviour
{
    public GameObject cutSceneObject;

    private Timer delayTimer = new(0.3f, false, false);

    private void LateUpdate()
    {
        if (!delayTimer.Update(Time.deltaTime))
            return;
        if (SaveManager.Current == null)
            return;
        if (!SaveManager.Current.GetBool("FirstDeathCutScene", false))
            return;

        SaveManager.Current.SetBool("FirstDeathCutScene", false);
        cutSceneObject.SetActive(true);
        Debug.Log(cutSceneObject.activeSelf);
    }
}
