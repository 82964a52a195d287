/*
 * Registers itself as the static instance and resets timeScale to 1. Each frame it publishes
 * unscaled time to the global shader property _UnscaledTime. Pause freezes time only when
 * IsMultiplaying is false, and both reset methods set timeScale back to 1.
 */
using Mirror;
using UnityEngine;

public class GameTimeManager : MonoBehaviour
{
    public static GameTimeManager Instance { get; private set; }

    private bool isInitialized = false;

    private int unscaledTimePropertyID;

    public static float UnscaledDeltaTime
    {
        get
        {
            // Clamped to 0.16 s so a long hitch cannot yield a huge step.
            return Mathf.Clamp(Time.unscaledDeltaTime, 0f, 0.16f);
        }
    }

    private void Awake()
    {
        Instance = this;
        isInitialized = true;

        Time.timeScale = 1f;

        unscaledTimePropertyID = Shader.PropertyToID("_UnscaledTime");
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        Shader.SetGlobalFloat(unscaledTimePropertyID, Time.unscaledTime);
    }

    public void Pause()
    {
        if (IsMultiplaying() == false)
        {
            Time.timeScale = 0f;
        }
    }

    public void ResetTimeScaleTo1()
    {
        Time.timeScale = 1f;
    }

    public void UpdatePauseState()
    {
        Time.timeScale = 1f;
    }

    private bool IsMultiplaying()
    {
        if (NetworkPlayer.Self == null)
        {
            return false;
        }

        if (NetworkPlayer.Self.isServer == false)
        {
            return true;
        }

        // A host whose server has a single connection is treated as not multiplaying, so Pause may
        // freeze time.
        if (NetworkServer.connections.Count == 1)
        {
            return false;
        }

        return true;
    }
}
