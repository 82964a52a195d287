/*
 * Parameterless helpers a cutscene can call. NewGame fades the screen out and restarts the game
 * from the fade callback, GoToFloor sends the observer to a named floor's spawn point, and StopBGM
 * stops background music.
 */
using UnityEngine;

public class CutSceneTimelineAnimator : MonoBehaviour
{

    public string floorName = "";
    public string spawnPointID = "";

    public RaceEntity newGameEntity;

    public void NewGame()
    {
        ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, new System.Action(() => {
            (Mirror.NetworkManager.singleton as BratavexNetworkManager).RestartGame();
        }), true, 0.5f, 2f, 2f);
    }

    public void GoToFloor()
    {
        var floor = DungeonManager.Instance.FindFloorByName(floorName);
        DungeonManager.Instance.MoveFloor(GameCamera.Instance.Observer, floor.guid, spawnPointID);
    }

    public void StopBGM()
    {
        SoundManager.Instance.StopBGM();
    }
}
