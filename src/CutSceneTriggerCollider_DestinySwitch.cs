/*
 * Each frame this needs an observer and an unplayed cutscene. When switchKey is set, it also needs
 * the destiny switch from SwitchManager.GetDestinySwitch to equal targetValue. It then starts the
 * cutscene if the observer's position lies inside this object's 2D collider.
 */
using UnityEngine;

public class CutSceneTriggerCollider_DestinySwitch : MonoBehaviour
{
    public CutScenePlayer cutScenePlayer;

    public string switchKey = "";
    public bool targetValue = true;

    private Collider2D currentCollider2D;

    private void Awake()
    {
        currentCollider2D = GetComponent<Collider2D>();
    }

    private void Update()
    {
        if (GameCamera.Instance == null || GameCamera.Instance.Observer == null)
        {
            return;
        }
        if (!cutScenePlayer.IsPlayable)
        {
            return;
        }
        if (switchKey.Length > 0 && SwitchManager.GetDestinySwitch(switchKey) != targetValue)
        {
            return;
        }

        if (currentCollider2D.OverlapPoint(GameCamera.Instance.Observer.transform.position))
        {
            cutScenePlayer.PlayCutScene();
        }
    }
}
