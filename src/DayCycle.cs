/*
 * Drives the scene's 2D lighting from a looping time of day between 0 and 1. Each LateUpdate
 * advances currentTime, picks a target color for globalLight and eases the light toward it. Three
 * modes are checked in order: a custom light set by SetCustomLightColor; the sun mode turned on
 * through UseSunLight, which also tints the background star, camera background and fog from
 * gradients; and otherwise a flat defaultDayLightColor. Other components can subscribe to
 * ExternalColor to multiply their own gradients into the sun color, and SetOverrideBackgroundColor
 * swaps in one gradient for both the background and the fog. The fog material is fed the camera
 * background color after the mode branch has run.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using System.Linq;
using System;

public class DayCycle : MonoBehaviour
{
    [Header("Time")]
    [Range(0, 1)]
    public float currentTime;
    /// <summary>
    /// Cycles per second: currentTime grows by realtime * deltaTime, so 0.01 gives one full day
    /// every 100 seconds, and zero or a negative value stops the clock.
    /// </summary>
    public float realtime;

    [Header("Custom Light")]
    public bool isCustomLightEnabled;
    public Color customLightColor = Color.white;
    [HideInInspector]
    public float customLightSpeed = 1;
    public bool isCustomLightSunAppliable;

    public Light2D globalLight;
    public SunAndMoon sunAndMoon;
    /// <summary>
    /// Starts false, so LateUpdate skips the sun branch until UseSunLight is set. Assign through
    /// the property so the sun-and-moon object is toggled as well.
    /// </summary>
    private bool useSunLight;
    public bool UseSunLight
    {
        get => useSunLight;
        set
        {
            useSunLight = value;
            if (sunAndMoon)
            {
                sunAndMoon.gameObject.SetActive(value);
            }
        }
    }

    public delegate Gradient GetExternalLightColor();
    public event GetExternalLightColor ExternalColor;

    [Header("Sun Light")]
    public Gradient dayColorGradient = new Gradient();
    private Color defaultDayLightColor = Color.white;

    [Header("Sun Light - Background Star")]

    public Gradient backgroundStarGradient = new Gradient();
    public SpriteRenderer backgroundStar;

    [Header("Sun Light - Background Camera")]

    public Gradient backgroundColorGradient = new Gradient();
    public Camera backgroundCamera;

    [Header("Sun Light - Fog")]
    public Gradient fogColorGradient = new Gradient();
    public Material fogMaterial;
    public SpriteRenderer backgroundFog;

    private bool overrideBackgroundColor = false;
    private Gradient overridingBackgroundGradient;

    private void LateUpdate()
    {
        //tick time
        {
            if (realtime > 0)
            {
                currentTime += realtime * Time.deltaTime;
                // Wraps the time back into the 0..1 range, e.g. 0.98 + 0.05 becomes 0.03.
                currentTime %= 1;
            }
        }
        Color curGlobalLightColor;
        // override
        if (isCustomLightEnabled)
        {
            if (isCustomLightSunAppliable)
            {
                curGlobalLightColor = dayColorGradient.Evaluate(currentTime) * customLightColor;
            }
            else
            {
                curGlobalLightColor = customLightColor;
            }

            // Moves the color at most deltaTime * customLightSpeed per frame in RGBA space. Going
            // from opaque white to opaque black at speed 1 covers a distance of about 1.73, so it
            // takes roughly 1.7 seconds.
            globalLight.color = Vector4.MoveTowards(globalLight.color, curGlobalLightColor, Time.deltaTime * customLightSpeed);
        }
        else
        {
            // 광원이 있다면
            if (UseSunLight)
            {
                // The sun branch writes to the star, the camera and the fog without null checks,
                // so all three must be assigned while UseSunLight is true.
                backgroundStar.color = backgroundStarGradient.Evaluate(currentTime);

                {
                    if (overrideBackgroundColor)
                    {
                        var color = overridingBackgroundGradient.Evaluate(currentTime);
                        backgroundCamera.backgroundColor = color;
                        backgroundFog.color = color;
                    }
                    else
                    {
                        backgroundCamera.backgroundColor = backgroundColorGradient.Evaluate(currentTime);
                        backgroundFog.color = fogColorGradient.Evaluate(currentTime);
                    }
                }
                Color eventLightColor = Color.white;
                if (ExternalColor != null)
                {
                    // Each subscriber's gradient is evaluated at the current time and multiplied
                    // in component-wise, starting from white; e.g. (1, 0.5, 0.5) and (0.5, 1, 1)
                    // combine to (0.5, 0.5, 0.5).
                    var invocationColors = ExternalColor.GetInvocationList().Cast<GetExternalLightColor>();
                    foreach (var item in invocationColors)
                    {
                        eventLightColor *= item().Evaluate(currentTime);
                    }
                }
                Color skyColor = dayColorGradient.Evaluate(currentTime) * defaultDayLightColor;
                curGlobalLightColor = skyColor * eventLightColor;
            }
            // 아닐경우
            else
            {
                // Without sun light, the fog and the star are made fully transparent and the light
                // targets defaultDayLightColor directly.
                if (backgroundFog)
                {
                    backgroundFog.color = Color.clear;
                }
                if (backgroundStar)
                {
                    backgroundStar.color = Color.clear;
                }
                curGlobalLightColor = defaultDayLightColor;
            }

            // Outside custom mode the easing rate is fixed at one unit per second.
            globalLight.color = Vector4.MoveTowards(globalLight.color, curGlobalLightColor, Time.deltaTime);
        }

        //Set Fog 
        if (fogMaterial)
        {
            // Runs in every mode, so in custom mode the fog keeps the last background color
            // written by the sun branch. Requires backgroundCamera whenever fogMaterial is set.
            fogMaterial.SetColor("_FogColor", backgroundCamera.backgroundColor);
        }
    }

    public void SetCurTime(float time)
    {
        currentTime = time;
    }
    public void AddTime(float delta)
    {
        currentTime += delta;
        if (currentTime > 1)
        {
            currentTime -= 1;
        }
    }

    /// <summary>
    /// 게임의 전체적인 광량을 바꿉니다.
    /// </summary>
    public void SetDayLightColor(Color color)
    {
        defaultDayLightColor = color;
    }

    public void SetCustomLightColor(Color color, bool applySun, float speed = 1)
    {
        isCustomLightEnabled = true;
        customLightColor = color;
        isCustomLightSunAppliable = applySun;
        customLightSpeed = speed;
        Debug.Log("Custom Light Enabled : " + color);
    }

    public void GetCurrentCustomLightSetting(out bool enabled, out Color color, out bool applySun, out float speed)
    {
        enabled = isCustomLightEnabled;
        color = customLightColor;
        applySun = isCustomLightSunAppliable;
        speed = customLightSpeed;
    }
    public void ResetCustomLightColor()
    {
        // Only clears the flag. The color, speed and sun setting are kept and are still reported
        // by GetCurrentCustomLightSetting, and the light eases back at the non-custom rate.
        isCustomLightEnabled = false;
        Debug.Log("Custom Light Disabled");
    }

    public void SetOverrideBackgroundColor(Gradient color)
    {
        overrideBackgroundColor = true;
        overridingBackgroundGradient = color;
        // From here one gradient drives both the camera background and the fog, and the star
        // renderer stays hidden until ResetOverrideBackgroundColor turns it back on.
        backgroundStar.enabled = false;
    }

    public void ResetOverrideBackgroundColor()
    {
        overrideBackgroundColor = false;
        backgroundStar.enabled = true;
    }
}
