using System;
using UnityEngine;

/// <summary>
/// Counts elapsed time up to <see cref="time"/>. Update adds the given delta and reports true once
/// the elapsed time reaches <see cref="time"/>; an auto-reset timer reads full (Check, Ratio) until
/// its next Update or AddTimer starts the next cycle, otherwise it holds full and keeps reporting
/// true until it is rewound (SetTimer, Ratio).
/// </summary>
[Serializable]
public class Timer
{
    /// <summary>Length of one cycle in seconds.</summary>
    public float time;

    [SerializeField]
    private float timer;

    [SerializeField]
    private bool autoReset;

    /// <summary>On restart, start at exactly 0 (true) or carry the time past the limit (false).</summary>
    [SerializeField]
    private bool forceInit;

    /// <summary>Completions are counted into ActiveCount.</summary>
    [SerializeField]
    private bool autoSetActive;

    /// <summary>Ratio writes are clamped to 0..1.</summary>
    [SerializeField]
    private bool autoRevertRatio;

    /// <summary>False runs the timer on real time: the scaled delta given to Update is unscaled.</summary>
    [SerializeField]
    private bool useTimeScale;

    /// <summary>How many times the timer completed since the last ResetActiveCount.</summary>
    public int ActiveCount { get; private set; }

    /// <summary>Set when an auto-reset timer completed: its next Update or AddTimer starts the next cycle at restartAt.</summary>
    private bool restartPending;

    private float restartAt;

    public Timer(float time = 0f, bool autoReset = true, bool forceInit = true, bool autoSetActive = true,
        bool autoRevertRatio = true, bool useTimeScale = true, bool applyStatusEffect = true)
    {
        this.time = time;
        this.autoReset = autoReset;
        this.forceInit = forceInit;
        this.autoSetActive = autoSetActive;
        this.autoRevertRatio = autoRevertRatio;
        this.useTimeScale = useTimeScale;
        // applyStatusEffect: the deltas callers pass already carry their speed/status multipliers.
    }

    /// <summary>Elapsed part of the cycle, 0 to 1. Writing it sets the elapsed time.</summary>
    public float Ratio
    {
        get => time > 0f ? timer / time : (timer >= time ? 1f : 0f);
        set
        {
            timer = (autoRevertRatio ? Mathf.Clamp01(value) : value) * time;
            restartPending = false;
        }
    }

    /// <summary>Adds deltaTime and returns true when the timer has reached its time.
    /// Update(0) only tests the timer.</summary>
    public bool Update(float deltaTime)
    {
        if (!useTimeScale && Time.timeScale > 0f)
        {
            deltaTime /= Time.timeScale;
        }
        if (restartPending)
        {
            restartPending = false;
            timer = restartAt;
        }
        timer += deltaTime;
        if (timer < time)
        {
            return false;
        }
        if (autoSetActive)
        {
            ActiveCount++;
        }
        if (autoReset)
        {
            restartAt = forceInit || time <= 0f ? 0f : Mathf.Min(timer - time, time);
            restartPending = true;
        }
        timer = time;
        return true;
    }

    /// <summary>True once the elapsed time has reached the timer's time; adds nothing.</summary>
    public bool Check()
    {
        return timer >= time;
    }

    /// <summary>Sets the elapsed time (0 restarts the timer; a value past time makes the next Update fire).</summary>
    public void SetTimer(float value = 0f)
    {
        timer = value;
        restartPending = false;
    }

    public float GetTimer()
    {
        return timer;
    }

    /// <summary>Adds time without reporting, held at the timer's time.</summary>
    public void AddTimer(float deltaTime)
    {
        if (restartPending)
        {
            SetTimer(restartAt);
        }
        timer = Mathf.Min(timer + deltaTime, Mathf.Max(time, timer));
    }

    /// <summary>Adds time without reporting and without a limit, so Ratio can go past 1.</summary>
    public void AddTimerNoLimit(float deltaTime)
    {
        if (restartPending)
        {
            SetTimer(restartAt);
        }
        timer += deltaTime;
    }

    public void ResetActiveCount()
    {
        ActiveCount = 0;
    }
}
