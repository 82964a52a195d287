/*
 * Runs one elemental particle effect in phases: SetMatrix places, sizes and starts the emitters
 * with area-scaled emission (phase 1), Stop halts them (phase 2), and LateUpdate destroys the
 * object once no particles remain, if auto-destroy is on.
 */
using UnityEngine;

public class ElementalParticle : MonoBehaviour
{
    public ParticleSystem particle;
    public ParticleSystem burstParticle;

    private bool autoDestroy = true;

    public bool flexibleFireRateBySize = true;

    public int ParticlePhase { get; private set; }

    private void LateUpdate()
    {
        // Stop only ends emission, so waiting for particleCount to reach zero lets particles
        // already emitted finish first.
        if (ParticlePhase == 2 && particle.particleCount == 0 && autoDestroy)
        {
            Destroy(this.gameObject);
        }
    }    

    public void SetMatrix(bool autoDestroy, Vector2 position, Vector2 size)
    {
        this.autoDestroy = autoDestroy;

        ParticlePhase = 1;

        transform.position = position;
        particle.transform.localPosition = Vector2.zero;

        var shape = particle.shape;
        shape.scale = size;

        if (flexibleFireRateBySize)
        {
            var emission = particle.emission;
            // Example: base rate 10 at size 2 by 3 gives 60; at 0.1 by 0.1 it gives 0.1, which the
            // floor below lifts to 2.5.
            float fireRate = emission.rateOverTime.constant;
            float calcFireRate = size.x * size.y;
            float finalFireRate = fireRate * calcFireRate;

            if (finalFireRate < fireRate * 0.25f)
                finalFireRate = fireRate * 0.25f;
            
            emission.rateOverTime = finalFireRate;
            emission.rateOverDistanceMultiplier = calcFireRate;
        }


        particle.Play();

        if (burstParticle)
        {
            var burstShape = burstParticle.shape;
            burstShape.scale = size;

            if (flexibleFireRateBySize)
            {
                var burstEmission = burstParticle.emission;
                var burst = burstEmission.GetBurst(0);
                float fireRate = burst.count.constant;
                // Burst count is scaled by the area with no floor: 30 at size 0.5 by 0.5 becomes
                // 7.5.
                burst.count = fireRate * size.x * size.y;
                burstEmission.SetBurst(0, burst);
            }

            burstParticle.Play();
        }
    }

    public void Stop()
    {
        ParticlePhase = 2;
        particle.Stop();

        if (burstParticle)
            burstParticle.Stop();
    }
}
