/*
 * Runs a bullet's ring-by-ring explosion after a destroy request. OnDestroyRequestReceived hides
 * and stops the bullet, marks it destroyed and resets the tier. From then on, each interval tick
 * of the server-only Update lays out a wider, squashed ring of points. CheckExplodeCollision
 * damages units near each point, spawns the client fx and may leave flame ground. Once the last
 * tier has ticked, the tier is set to -1, which halts Update, and the base destroy runs.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Bullet))]
public class BulletDestroyModule_ProgressiveExplode : BulletDestroyModule
{
    [Header("Progressive Explosion Generation")]
    public Timer explodeIntervalTimer = new Timer(0.2f);
    public int explodeTier = 1;
    int currentExplodeTier;

    [Header("Each Explosion Element")]
    public GameObject explodeFxPrefab;
    List<UnitAvatar> sameHit = new List<UnitAvatar>(); //Unit::HitPart에서 중복 피격을 방지하기 위한 것입니다.
    bool forceDestroy;
    public float explodeRadius = 1f;

    /// <summary>
    /// This buffer is static, so every instance shares it, and it has four slots.
    /// </summary>
    static TopdownRigidbody[] rigidbodies = new TopdownRigidbody[4];
    /// <summary>
    /// This buffer holds 15 points. The largest ring needs 3 * (explodeTier + 1) points, so that
    /// count fits only while explodeTier is at most 4.
    /// </summary>
    static Vector2[] points = new Vector2[15];


    private void Update() {
        if (Bullet.isServer == false)
            return;

        if (currentExplodeTier == -1)
            return;

        if (IsDestroyed) {
            if (explodeIntervalTimer.Update(Time.deltaTime)) {
                if(!forceDestroy) {
                    // Ring size grows with the tier. With explodeRadius 1, tier 0 gives 3 points
                    // at radius 1 and tier 1 gives 6 points at radius 2.
                    int pointsCount = 3 * (currentExplodeTier + 1);
                    GetEquallySpacedPointsOnCircleNonAlloc(explodeRadius * (currentExplodeTier + 1), pointsCount, transform.position, points);

                    for(int i=0; i < pointsCount; ++i) {
                        CheckExplodeCollision(points[i]);
                    }
                }
                
                // The tier still advances on a forced destroy, so the base destroy comes after the
                // same number of ticks even though no rings are cast.
                currentExplodeTier++;
                if(currentExplodeTier > explodeTier) {
                    currentExplodeTier = -1;
                    base.OnDestroyRequestReceived(forceDestroy); //기초 파괴 FX
                }
            }
        }
    }


    public override void OnSpawn() {
        base.OnSpawn();
        Bullet.TopdownActor.bodyRenderer.enabled = true;
        // sameHit lasts for the bullet's whole life, so a unit is hit once across all rings. It is
        // cleared here on each spawn.
        sameHit.Clear();
    }
    public override void OnDestroyRequestReceived(bool forceDestroy) {
        this.forceDestroy = forceDestroy;
        MoveModule.CanMove = false;
        // The renderer is hidden for the duration of the explosion, and OnSpawn turns it back on.
        Bullet.TopdownActor.bodyRenderer.enabled = false;
        IsDestroyed = true;

        currentExplodeTier = 0; //prevent overlap execute
        explodeIntervalTimer.SetTimer(99f);

        if (forceDestroy == false) {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.075f, 0.2f, 1f);
        }
    }
    void CheckExplodeCollision(Vector3 pos) {
        RpcExplodeFx(pos);

        int contactCount = TopdownSpatialHash.CircleCastNonAlloc(pos, explodeRadius, rigidbodies);
        for (int i = 0; i < contactCount; ++i) {
            Vector3 dir = pos - rigidbodies[i].transform.position;
            // Doubling y undoes the halved y of the ring points, so the range check uses an
            // unsquashed distance.
            dir.y *= 2f;
            if (dir.magnitude > explodeRadius)
                continue;

            UnitAvatar unitAvatar = rigidbodies[i].transform.GetComponent<UnitAvatar>();
            if (unitAvatar && !sameHit.Contains(unitAvatar)) {
                DamageInstance damageInstance = DamageInstance.GetDamage(
                    Bullet.NetworkOwner, Bullet.damageId, rigidbodies[i].transform.position, Bullet.AttackableFactionLayers, Bullet.Damage, EDamageType.Projectile, EDamageFromType.None,
                    unitAvatar.transform.position - transform.position, Bullet.StaggeringLevel, Bullet.ExternalForcePower
                    );
                unitAvatar.ApplyDamage(damageInstance);
                sameHit.Add(unitAvatar);
            }
        }

        if (explodeRadius > 0 && Bullet.NetworkOwner && Bullet.NetworkOwner.NetworkflameGround) {

            Bullet.NetworkOwner.NetworkflameGround.CreateFlameGround(pos, explodeRadius, 3);
        }
    }
    [ClientRpc]
    void RpcExplodeFx(Vector3 pos) {
        SpriteFx.Pool.Spawn(explodeFxPrefab, pos, null);
    }
    static void GetEquallySpacedPointsOnCircleNonAlloc(float radius, int count, Vector2 offset, Vector2[] points) {
        for (int idx = 0; idx < count; ++idx) {
            float rad = 2 * Mathf.PI * idx / count;
            // Sine is halved, so each ring is an ellipse. At idx/count = 1/4 the point sits
            // radius/2 above offset.
            points[idx].Set(radius * Mathf.Cos(rad) + offset.x, radius * Mathf.Sin(rad)/2f + offset.y);
        }
    }
}
