/*
 * Starts the linked cutscene when the spawner raises OnClear, subscribing in Start and
 * unsubscribing in OnDestroy. The IsPlayable check stops a later clear from replaying it.
 */
using UnityEngine;

public class CutSceneTriggerEnemySpawnerClear : MonoBehaviour
{
    public EnemySpawner spawner;
    public CutScenePlayer cutScenePlayer;

    private void Start()
    {
        spawner.OnClear += HandleEnemyZoneCleared;
    }

    private void OnDestroy()
    {
        spawner.OnClear -= HandleEnemyZoneCleared;
    }

    private void HandleEnemyZoneCleared()
    {
        if(!cutScenePlayer.IsPlayable)
        {
            return;
        }
        cutScenePlayer.PlayCutScene();
    }

}
