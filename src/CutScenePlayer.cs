/*
 * Serializable records pair scene objects (actor rendering data, transforms, 2D lights) with
 * string IDs, and CutScenePlayer plays a list of clips once. PlayCutScene claims the static
 * Current slot, blocks the pause panel and starts a coroutine on CombatManager. That coroutine
 * turns on peace mode, stops the observer, blocks avatar input and plays each clip in array order.
 * Afterwards it restores those settings, clears Current and fires onEndCutscene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

[Serializable] public class CutSceneActor
{
    public TopdownActorRenderingMetadata obj;
    public string actorID = "NONAME";
}

[Serializable] public class CutScenePosition
{
    public Transform position;
    public string positionID = "NONAME";
}

[Serializable] public class CutSceneLight
{
    public Light2D light;
    public string lightID = "NONAME";
}

public class CutScenePlayer : MonoBehaviour
{
    public static CutScenePlayer Current { get; private set; }

    public ICutSceneWithActors CurrentActors { get; private set; }

    public CutSceneClip_Basic[] clips;

    /// <summary>
    /// Only ever incremented, so IsPlayable is true until the first start and each player runs at
    /// most once.
    /// </summary>
    int playedCount = 0;

    public bool IsPlayable { get => playedCount == 0; }
    public bool IsPlaying { get; private set; }

    public Action onEndCutscene = null;

    public void PlayCutScene()
    {
        if(Current)
        {
            Debug.Log("플레이중인 다른 컷씬이 감지됨");
            return;
        }
        if( ! IsPlayable)
        {
            Debug.Log("이 컷씬은 이미 한번 플레이되었던 이력이 있음");
            return;
        }
        Current = this;
        UIManager.Instance.SetAllowPausePanelOpening(false);
        playedCount++;
        // The coroutine is owned by CombatManager, not by this component, so disabling this object
        // does not stop it.
        CombatManager.Instance.StartCoroutine(CutSceneCoroutine());
    }

    IEnumerator CutSceneCoroutine()
    {
        IsPlaying = true;
        CombatManager.Instance.PeaceMode = true;
        GameCamera.Instance.Observer.Stop();
        PlayerInputController.Instance.BlockAvatarInput = true;

        for (int i = 0; i < clips.Length; i++)
        {
            // Null when the clip does not implement ICutSceneWithActors.
            CurrentActors = clips[i] as ICutSceneWithActors;
            yield return clips[i].CutScene();
        }

        CombatManager.Instance.PeaceMode = false;
        PlayerInputController.Instance.BlockAvatarInput = false;
        UIManager.Instance.SetAllowPausePanelOpening(true);
        Current = null;
        onEndCutscene?.Invoke();
        // Cleared after the call so that a callback fires only for the run it was added to.
        onEndCutscene = null;
        IsPlaying = false;
    }
}
