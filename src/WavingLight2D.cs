/*
 * Makes a 2D light's outer radius flicker smoothly. Each frame t advances by deltaTime *
 * wavingSpeed, and Perlin noise adds up to about wavingPower to defaultRadius, so the defaults
 * give roughly 5 to 5.5 before scaleMultiplier.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.Rendering.Universal.Light2D))]
public class WavingLight2D : MonoBehaviour
{
    public UnityEngine.Rendering.Universal.Light2D light2D;
    public float defaultRadius = 5f;
    public float wavingSpeed = 4f;
    public float wavingPower = 0.5f;
    [HideInInspector]
    public float scaleMultiplier = 1.0f;

    float t;

    void Update()
    {
        t += Time.deltaTime * wavingSpeed;
        float curRadius = defaultRadius + Mathf.PerlinNoise(t, 0) * wavingPower;
        light2D.pointLightOuterRadius = curRadius * scaleMultiplier;
    }
}
