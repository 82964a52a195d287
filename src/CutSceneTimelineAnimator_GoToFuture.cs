/*
 * Cutscene helpers that send the observer to a named floor and spawn point, stop background music,
 * play a camera glitch effect by integer type, and start a hit feedback on the observer.
 */
using UnityEngine;

public class CutSceneTimelineAnimator_GoToFuture : MonoBehaviour
{
    public string floorName = "TheRabbittownPrologue-Future";
    public string spawnPoint = "FUTURESTART";

    public void GoToFuture()
    {
        var floor = DungeonManager.Instance.FindFloorByName(floorName);
        DungeonManager.Instance.MoveFloor(GameCamera.Instance.Observer, floor.guid, spawnPoint);
    }

    public void StopBGM()
    {
        SoundManager.Instance.StopBGM();
    }

    public void Glitch(int type)
    {
        GameCamera.Instance.glitch.Play(type);
    }

    public void ActorDown()
    {
        GameCamera.Instance.Observer.StartHitFeedback(999, 0, 999f);
    }
}
