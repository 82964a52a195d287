/*
 * Plays a color gradient on a 2D light: each frame the timer advances by frame time and the light
 * takes the gradient color at the timer's Ratio. Initialize restarts from the start color
 * immediately.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightAnimator : MonoBehaviour
{
    public Gradient colorOverTime = new Gradient();

    public Light2D light2D;

    public Timer animationTimer = new Timer(1);

    private void Awake()
    {
        // Falls back to a Light2D on the same object when none is assigned.
        if (light2D == null)
        {
            light2D = GetComponent<Light2D>();
        }
    }

    private void Update()
    {
        animationTimer.AddTimer(Time.deltaTime);
        light2D.color = colorOverTime.Evaluate(animationTimer.Ratio);
    }

    public void Initialize()
    {
        animationTimer.SetTimer(0);
        light2D.color = colorOverTime.Evaluate(0);
    }
}
