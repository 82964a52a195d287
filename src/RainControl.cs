using UnityEngine;

/// <summary>
/// The rain over the camera; on while the floor the camera shows has rain.
/// </summary>
public class RainControl : MonoBehaviour
{
    public ParticleSystem[] rainParticles = new ParticleSystem[0];
    public FMODUnity.StudioEventEmitter rainAmbience;

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
        foreach (var particle in rainParticles)
        {
            if (!particle) continue;
            if (active) particle.Play();
            else particle.Stop();
        }
        SetRainAmbient(active);
    }

    /// <summary>The sound of the rain, which a scene may silence while the rain keeps falling.</summary>
    public void SetRainAmbient(bool on)
    {
        if (!rainAmbience) return;
        if (on) rainAmbience.Play();
        else rainAmbience.Stop();
    }
}
