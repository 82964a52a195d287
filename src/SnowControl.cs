/*
 * Shows or hides the snow object and plays or stops its particle systems to match.
 */
using UnityEngine;

/// <summary>
/// The snowfall over the camera.
/// </summary>
public class SnowControl : MonoBehaviour
{
    public ParticleSystem[] snowParticles = new ParticleSystem[0];

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
        foreach (var particle in snowParticles)
        {
            // Empty array slots are skipped.
            if (!particle) continue;
            if (active) particle.Play();
            else particle.Stop();
        }
    }
}
