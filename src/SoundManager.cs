/*
 * PlayBGM and PlayAmbience pass their own instance and path fields by reference into the shared
 * Play and Stop, so both channels follow one set of rules. A channel's path field doubles as its
 * playing flag: null means it holds no instance. The last manager to wake becomes Instance, and
 * only that one stops both channels when destroyed.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the background music and the ambience, one event instance each. Asking for the event
/// that already plays keeps it running; another one replaces it after the old one fades out.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    private EventInstance bgmInstance;
    private EventInstance ambienceInstance;
    private string bgmPath;
    private string ambiencePath;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            StopBGM();
            StopAmbience();
            Instance = null;
        }
    }

    public void PlayBGM(EventReference bgm)
    {
        Play(bgm, ref bgmInstance, ref bgmPath);
    }

    public void StopBGM()
    {
        Stop(ref bgmInstance, ref bgmPath);
    }

    public void PlayAmbience(EventReference ambience)
    {
        Play(ambience, ref ambienceInstance, ref ambiencePath);
    }

    private void StopAmbience()
    {
        Stop(ref ambienceInstance, ref ambiencePath);
    }

    private static void Play(EventReference reference, ref EventInstance instance, ref string playingPath)
    {
        // A null reference silences the channel.
        if (reference.IsNull)
        {
            Stop(ref instance, ref playingPath);
            return;
        }
        // Comparing paths means a repeated request for the running event is ignored and does not
        // restart it.
        if (playingPath == reference.Path)
        {
            return;
        }
        Stop(ref instance, ref playingPath);
        instance = RuntimeManager.CreateInstance(reference);
        instance.start();
        playingPath = reference.Path;
    }

    private static void Stop(ref EventInstance instance, ref string playingPath)
    {
        // Returning here keeps stop and release off an instance that was never created or already
        // released.
        if (playingPath == null)
        {
            return;
        }
        instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        instance.release();
        playingPath = null;
    }
}
