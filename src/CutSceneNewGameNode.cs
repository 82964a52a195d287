/*
 * Cutscene graph node that saves, waits, asks the network manager to restart the game, and then
 * holds the cutscene until the screen fader is finished or idle. MoveNext follows the single
 * override-connected "to" port, so the chain ends after this node when nothing is wired there.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/새 게임 불러오기", 1000)]
public class CutSceneNewGameNode : CutSceneNode
{
    public RaceEntity race;

    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public float waitBeforeFadeOut = 2.5f;

    public override IEnumerator DoMicroEvent()
    {
        // Saving comes first so that it runs before the restart call below.
        SaveManager.Save(true);
        yield return new WaitForSeconds(waitBeforeFadeOut);
        (Mirror.NetworkManager.singleton as BratavexNetworkManager).RestartGame();
        // The loop ends once FadingState is FadeEnd or None; any other state yields one frame and
        // checks again.
        while (ScreenFader.Instance.FadingState != ScreenFader.EFadingState.FadeEnd &&
               ScreenFader.Instance.FadingState != ScreenFader.EFadingState.None)
        {
            yield return null;
        }
    }

    public override CutSceneNode MoveNext()
    {
        var port = GetOutputPort("to").Connection;
        if (port != null)
        {
            var node = port.node as CutSceneNode;
            return node;
        }
        else
        {
            return null;
        }
    }
}
