using UnityEngine;

/// <summary>
/// A particle trail under a bullet. When the bullet goes away the trail is detached so its
/// particles finish instead of vanishing, and it is destroyed once they have. In multiplayer a
/// faded bullet (see BulletRenderer) gets a fainter trail with fewer particles.
/// </summary>
public class BulletChildParticle : MonoBehaviour
{
    public ParticleSystem[] particles = new ParticleSystem[0];
    public float detachedLifeTime = 1f;
    public float transparentRateOnMultiplayer = 0.3f;

    public void Detach()
    {
        transform.SetParent(null, true);
        foreach (var particle in particles)
        {
            if (particle) particle.Stop();
        }
        Destroy(gameObject, detachedLifeTime);
    }

    public void SetTransparentOnMultiplayer(int ownerIndex)
    {
        if (!BulletRenderer.IsFadedOnMultiplayer(ownerIndex)) return;

        foreach (var particle in particles)
        {
            if (!particle) continue;

            var emission = particle.emission;
            emission.rateOverTime = emission.rateOverTime.constant * transparentRateOnMultiplayer;
        }
    }
}
