/*
 * A boss unit with three bullet patterns, all spawned through Bullet.Pool with standard
 * direct-attack damage against hostile faction layers. Firebullet fires one shot at once toward
 * the current looking position. FireTetrisBullet and FireMultibullet first check the shared state
 * field, set it, and start a coroutine that fires timed waves and sets state back to Idle when it
 * finishes. Because both patterns share that field, a request made while either one runs is
 * dropped, not queued. Firebullet neither reads nor changes state, so it can fire during either
 * pattern.
 */
using System.Collections;
using UnityEngine;

public class Unit_SimpleBoss : UnitAvatar
{
    [Header("Parttern: FireBullet")]
    public GameObject bulletPrefab;
    
    [Header("Parttern: FireMultibullet")]
    public GameObject multibulletPrefab;

     [Header("Parttern: FireTetrisBullet")]
    public GameObject tetrisBulletPrefab;

    public void Firebullet()
    {
        var damage = RequestStandardDamage();
        var layer = GetHostileFactionLayers(EDamageFromType.DirectAttack);
        var beginPos = transform.position;
        var endPos = (Vector3)CurrentLookingPosition;
        Debug.Log("Firebullet");
        Bullet.Pool.Spawn(bulletPrefab, beginPos, false, EDamageFromType.DirectAttack, "SimpleBullet", damage, 0, 0f, this, layer, ownerOrigin: beginPos, targetPos: endPos);
    }

    /// <summary>
    /// Shows which coroutine pattern is running; a new pattern starts only from Idle.
    /// </summary>
    public enum EState
    {
        Idle,
        FireMultibullet,
        FireTetrisBullet,
    }
    public EState state;
    public void FireTetrisBullet(Transform[] points)
    {
        if (state != EState.Idle)
        {
            return;
        }
        state = EState.FireTetrisBullet;
        StartCoroutine(FireTetrisBulletCoroutine(points));
    }
    private IEnumerator FireTetrisBulletCoroutine(Transform[] points)
    {
        // There are four waves, each firing one bullet from every point, with 0.25 s after each
        // wave and 0.1 s more at the end. With 3 points that makes 12 bullets, and state returns
        // to Idle after about 1.1 s.
        for (var i = 0; i < 4; i++)
        {
            foreach (var point in points)
            {
                var damage = RequestStandardDamage();
                var layer = GetHostileFactionLayers(EDamageFromType.DirectAttack);
                var beginPos = point.position;
                // Each bullet aims one unit along the point's up axis, so its direction follows
                // the point's rotation, not the target.
                var endPos = point.position + point.up;
                Debug.Log("Firebullet");
                Bullet.Pool.Spawn(tetrisBulletPrefab, beginPos, false, EDamageFromType.DirectAttack, "SimpleBullet", damage, 0, 0f, this, layer, ownerOrigin: beginPos, targetPos: endPos);
            }
            yield return new WaitForSeconds(0.25f);
        }
        yield return new WaitForSeconds(0.1f);
        state = EState.Idle;
    }

    /// <summary>
    /// With count of zero or less, the coroutine runs straight to its end inside StartCoroutine, so
    /// state is Idle again before this method returns.
    /// </summary>
    public void FireMultibullet(int count, float fireInterval)
    {
        if (state != EState.Idle)
        {
            return;
        }
        state = EState.FireMultibullet;
        StartCoroutine(FireMultibulletCoroutine(count, fireInterval));
    }
    private IEnumerator FireMultibulletCoroutine(int count, float fireInterval)
    {
        for (var i = 0; i < count; i++)
        {
            // Damage, layers and aim are recomputed for each shot, so later shots follow a target
            // that has moved.
            var damage = RequestStandardDamage();
            var layer = GetHostileFactionLayers(EDamageFromType.DirectAttack);
            var beginPos = transform.position;
            var endPos = (Vector3)CurrentLookingPosition;
            Debug.Log("Firebullet");
            Bullet.Pool.Spawn(multibulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "SimpleBullet", damage, 0, 0f, this, layer, ownerOrigin: beginPos, targetPos: endPos);
            // The whole volley takes count × fireInterval; 5 shots at 0.2 s keep state busy for
            // 1.0 s.
            yield return new WaitForSeconds(fireInterval);
        }
        state = EState.Idle;
    }
}
