using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Area-of-effect warning marker from the UI pool. It shows for the time given to SetTime
/// (advanced at timerScale: 0 holds it until it is set back to 1), then may fade out
/// (<see cref="CanFadeOut"/>): by its own alpha at 4 per second, or, with
/// <see cref="DespawnByAnimator"/>, by letting its animator play the end clip before despawning.
/// </summary>
public abstract class UI_AOEWarning : UI_ObjectPoolable
{
    [Header("Area")]
    public Image areaImage;

    /// <summary>
    /// Speed of the warning timer. 0 freezes the marker until it is set back to 1.
    /// </summary>
    [HideInInspector]
    public float timerScale = 1f;

    private Timer timer = new Timer(0f, false);

    private bool fading;

    private Animator2D_Basic endAnimator;

    private string fadeStartState;

    private float fadeElapsed;

    protected Vector3 fromPosition;

    protected Vector3 toPosition;

    /// <summary>
    /// True when the animator's end clip despawns the marker instead of the alpha fade.
    /// </summary>
    public virtual bool DespawnByAnimator => false;

    public override EUIObjectPoolingParent GetParent()
    {
        return EUIObjectPoolingParent.World;
    }

    /// <summary>
    /// True once the warning time is over: the marker may play its end and go.
    /// </summary>
    public bool CanFadeOut()
    {
        return fading;
    }

    public virtual void SetFromPosition(Vector3 from)
    {
        fromPosition = from;
    }

    public virtual void SetToPosition(Vector3 to)
    {
        toPosition = to;
    }

    public virtual void SetColor(Color color)
    {
        if (areaImage)
            areaImage.color = color;
    }

    public void SetTime(float time)
    {
        timer.time = time;
    }

    protected virtual void Update()
    {
        if (!IsSpawned)
            return;

        if (!fading)
        {
            // A frozen marker (timerScale 0) waits without counting.
            if (timerScale <= 0f || !timer.Update(Time.deltaTime * timerScale))
                return;

            fading = true;
            fadeElapsed = 0f;
            endAnimator = DespawnByAnimator ? GetComponentInChildren<Animator2D_Basic>() : null;
            fadeStartState = endAnimator ? endAnimator.CurrentStateName : null;
        }

        fadeElapsed += Time.deltaTime;

        if (endAnimator)
        {
            // The end clip starts when the animator leaves the idle state through CanFadeOut.
            if (endAnimator.CurrentStateName != fadeStartState)
            {
                if (endAnimator.IsStateEnded)
                    Despawn();
                return;
            }

            // An animator that finds no end clip within a second falls back to the fade.
            if (fadeElapsed < 1f)
                return;
        }

        if (!CanvasGroup)
        {
            Despawn();
            return;
        }

        float alpha = CanvasGroup.alpha - Time.deltaTime * 4f;
        if (alpha <= 0f)
        {
            Despawn();
            return;
        }

        CanvasGroup.alpha = alpha;
    }

    /// <summary>
    /// A reused marker starts its time again, fully visible and running.
    /// </summary>
    public override void OnSpawn()
    {
        timer.SetTimer();
        timerScale = 1f;
        fading = false;
        endAnimator = null;
        fadeStartState = null;

        if (CanvasGroup)
            CanvasGroup.alpha = 1f;
    }
}
