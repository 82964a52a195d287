/*
 * Polls each frame and starts the linked cutscene once the observed player's position lies inside
 * this object's 2D collider. It does so only while the cutscene has not played and, when switchKey
 * is non-empty, while the named switch equals targetValue. An empty switchKey skips the switch
 * test.
 */
using UnityEngine;

public class CutSceneTriggerCollider : MonoBehaviour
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
        if(GameCamera.Instance == null || GameCamera.Instance.Observer == null)
        {
            return;
        }

        if(!cutScenePlayer.IsPlayable)
        {
            return;
        }

        if (switchKey.Length > 0 && SwitchManager.GetSwitch(switchKey) != targetValue)
        {
            return;
        }

        if (currentCollider2D.OverlapPoint(GameCamera.Instance.Observer.transform.position))
        {
            cutScenePlayer.PlayCutScene();
        }
    }
}
