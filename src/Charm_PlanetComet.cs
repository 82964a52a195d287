/*
 * Moves this object around the avatar in a wobbling orbit and turns its body to face along the
 * path. Awake picks a random starting angle and noise seed so that separate instances do not move
 * in step. Each update advances the angle, varies the radius and depth with Perlin noise, eases
 * the object toward the resulting point and turns body toward it.
 */
using UnityEngine;

public class Charm_PlanetComet : Charm_StatusInstance
{
    [Header("Orbit")]
    public float orbitRadius = 2.5f;
    /// <summary>
    /// Radians per second, because the angle feeds Cos and Sin. At 1.2, one full lap takes about
    /// 5.2 seconds.
    /// </summary>
    public float orbitSpeed = 1.2f;

    public float orbitNoiseStrength = 0.4f;   // 반경 흔들림 세기
    public float orbitNoiseSpeed = 0.8f;      // 흔들림 속도

    private float orbitAngle;
    private float noiseSeed;

    public Transform body;

    void Awake()
    {
        orbitAngle = Random.Range(0f, Mathf.PI * 2f);
        noiseSeed = Random.Range(0f, 1000f);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (NetworkAvatar == null)
            return;

        orbitAngle += orbitSpeed * Time.deltaTime;

        // Perlin output of about 0..1 is remapped to about -1..1, so the radius moves about 0.4
        // either side of 2.5.
        float noise =
            (Mathf.PerlinNoise(noiseSeed, Time.time * orbitNoiseSpeed) * 2f - 1f)
            * orbitNoiseStrength;

        float dynamicRadius = orbitRadius + noise;

        float x = Mathf.Cos(orbitAngle) * dynamicRadius;
        float y = Mathf.Sin(orbitAngle) * dynamicRadius;

        // ⭐ 은하 누운 느낌
        float z =
            Mathf.PerlinNoise(noiseSeed + 100f, Time.time * orbitNoiseSpeed * 0.7f)
            * 0.3f - 0.15f;

        // Adds a small depth offset of about -0.15 to 0.15. It comes from a second noise channel
        // shifted by 100 so that it does not follow the radius.
        Vector3 orbitPos =
            NetworkAvatar.transform.position +
            new Vector3(x, y, z);

        // ⭐ 추적 보간 (부드러운 궤도 이동)
        float followSpeed = 8f;
        // Covers 8 × deltaTime of the remaining gap each frame, so the object trails the orbit
        // point instead of snapping to it.
        transform.position = Vector3.Lerp(
            transform.position,
            orbitPos,
            Time.deltaTime * followSpeed
        );

        // =========================
        // Body Rotation (Comet)
        // =========================
        Vector3 moveDir =
            (orbitPos - transform.position).normalized;

        // Normalizing gives a zero vector when the object is already at the target, so rotation is
        // skipped in that case.
        if (moveDir.sqrMagnitude > 0.01f)
        {
            float angle =
                Mathf.Atan2(moveDir.y, moveDir.x) * Mathf.Rad2Deg;

            // Subtracting 90 degrees turns the body's local up axis toward the move direction, and
            // the Lerp eases the turn.
            body.rotation = Quaternion.Lerp(
                body.rotation,
                Quaternion.Euler(0f, 0f, angle - 90f),
                Time.deltaTime * 6f
            );
        }
    }
}
