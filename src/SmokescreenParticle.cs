/*
 * Destroys its own GameObject once both particle systems are assigned and empty. Stop halts
 * emission, so the existing particles can fade out first.
 */
using UnityEngine;

public class SmokescreenParticle : MonoBehaviour
{
    public ParticleSystem particle;
    public ParticleSystem subParticle;

    private void LateUpdate()
    {
        if (particle && particle.particleCount == 0 && subParticle && subParticle.particleCount == 0)
        {
            Destroy(gameObject);
        }
    }

    public void Stop()
    {
        if (particle)
        {
            particle.Stop();
        }
        if (subParticle)
        {
            subParticle.Stop();
        }
    }
}
