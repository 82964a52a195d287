using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Covers the screen between scenes and floors. FadeOut waits warmUpTime, fades the cover in at
/// fadingSpeed (alpha per second, unscaled time), calls the callback behind the dark screen, waits
/// waitTime and, with autoFadeIn, fades out again. At rest, and while fading in, FadingState is
/// FadeIn, the same state as None (the input controller opens panels on FadeIn, the HUD menu on
/// None, the AI runs on None); it is FadeEnd while a fade that did not fade in keeps the screen
/// covered. Also holds the loading screens, the build flags and the Steam avatars cached for the HUD.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public enum ScreenType
    {
        None,
        NextFloor
    }

    public enum EFadingState
    {
        None,
        WarmUp,
        FadeOut,
        Wait,
        FadeEnd,
        FadeIn = None
    }

    public static ScreenFader Instance { get; private set; }

    [Header("Build")]
    public bool IsTestMode;
    public bool DemoBuild;
    public bool SampleBuild;
    public float SampleDemoBuildTime = 1800f;

    [Header("Fade")]
    public Image fadeImage;
    public Image blackBackground;
    /// <summary>The stage-change animation shown for ScreenType.NextFloor.</summary>
    public Animator2D_UI nextFloorAnimation;

    [Header("Loading Screen")]
    public CanvasGroup loadingScreenImage;
    public GameObject[] loadingScreens = new GameObject[0];
    public int currentLoadingScreenType = -1;

    /// <summary>Steam avatars by Steam ID, filled as they arrive.</summary>
    public Dictionary<ulong, Texture2D> avatars = new Dictionary<ulong, Texture2D>();

    /// <summary>True when a fade starts covering the screen, false when it is clear again.</summary>
    public event Action<bool> OnChangeFadeState;

    public EFadingState FadingState { get; private set; } = EFadingState.None;

    public bool IsFading => FadingState != EFadingState.None && FadingState != EFadingState.FadeEnd;

    private Coroutine fadeCoroutine;
    private float alpha;

    private void Awake()
    {
        Instance = this;
        SetAlpha(0f);
        ShowCover(ScreenType.None, true, 1f, false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void FadeOut(ScreenType screenType, Action onFadeOut = null, bool autoFadeIn = true, float waitTime = 0.5f,
        float fadingSpeed = 2f, float warmUpTime = 0f, bool blackBackground = true, float scale = 1f)
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeOutCoroutine(screenType, onFadeOut, autoFadeIn, waitTime, fadingSpeed,
            warmUpTime, blackBackground, scale));
    }

    public void FadeIn(float fadingSpeed = 2f)
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeInCoroutine(fadingSpeed));
    }

    /// <summary>Changes the cover colour; without changeAlpha the current fade amount is kept.</summary>
    public void SetFadeColor(Color color, bool changeAlpha)
    {
        if (!fadeImage)
        {
            return;
        }
        if (!changeAlpha)
        {
            color.a = alpha;
        }
        else
        {
            alpha = color.a;
        }
        fadeImage.color = color;
    }

    /// <summary>Shows the loading screen of a type (an index into loadingScreens; -1 shows none).</summary>
    public void SetLoadingScreen(int screenType)
    {
        currentLoadingScreenType = screenType;
        for (int i = 0; i < loadingScreens.Length; i++)
        {
            if (loadingScreens[i])
            {
                loadingScreens[i].SetActive(i == screenType);
            }
        }
    }

    public void ClearLoadingScreen()
    {
        SetLoadingScreen(-1);
    }

    private IEnumerator FadeOutCoroutine(ScreenType screenType, Action onFadeOut, bool autoFadeIn, float waitTime,
        float fadingSpeed, float warmUpTime, bool useBlackBackground, float scale)
    {
        OnChangeFadeState?.Invoke(true);
        FadingState = EFadingState.WarmUp;
        if (warmUpTime > 0f)
        {
            yield return new WaitForSecondsRealtime(warmUpTime);
        }

        FadingState = EFadingState.FadeOut;
        ShowCover(screenType, useBlackBackground, scale, true);
        while (alpha < 1f)
        {
            SetAlpha(fadingSpeed > 0f ? alpha + Time.unscaledDeltaTime * fadingSpeed : 1f);
            yield return null;
        }

        onFadeOut?.Invoke();

        FadingState = EFadingState.Wait;
        if (waitTime > 0f)
        {
            yield return new WaitForSecondsRealtime(waitTime);
        }

        if (autoFadeIn)
        {
            yield return FadeInCoroutine(fadingSpeed);
        }
        else
        {
            FadingState = EFadingState.FadeEnd;
            fadeCoroutine = null;
        }
    }

    private IEnumerator FadeInCoroutine(float fadingSpeed)
    {
        FadingState = EFadingState.FadeIn;
        while (alpha > 0f)
        {
            SetAlpha(fadingSpeed > 0f ? alpha - Time.unscaledDeltaTime * fadingSpeed : 0f);
            yield return null;
        }
        ShowCover(ScreenType.None, true, 1f, false);
        fadeCoroutine = null;
        OnChangeFadeState?.Invoke(false);
    }

    private void SetAlpha(float value)
    {
        alpha = Mathf.Clamp01(value);
        if (fadeImage)
        {
            Color color = fadeImage.color;
            color.a = alpha;
            fadeImage.color = color;
        }
        if (blackBackground)
        {
            Color color = blackBackground.color;
            color.a = alpha;
            blackBackground.color = color;
        }
    }

    private void ShowCover(ScreenType screenType, bool useBlackBackground, float scale, bool visible)
    {
        if (blackBackground)
        {
            blackBackground.gameObject.SetActive(visible && useBlackBackground);
        }
        if (nextFloorAnimation)
        {
            bool show = visible && screenType == ScreenType.NextFloor;
            nextFloorAnimation.gameObject.SetActive(show);
            if (show)
            {
                nextFloorAnimation.transform.localScale = Vector3.one * scale;
                nextFloorAnimation.SetEntryState();
            }
        }
    }
}
