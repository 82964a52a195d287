/*
 * Handles the explosion when a bullet is destroyed, running on the server. An unforced destroy
 * request damages the combat behaviours whose hitboxes lie inside a circle or half-height ellipse
 * around the bullet. It can also shake the camera and fire a ring of child bullets, then hands off
 * to the base destroy. While the bullet flies, SetMoveModule arms a warning timer from its
 * lifetime and the server's Update advances it. When the timer fires, an RPC starts the AOE
 * warning marker that clients created in OnSpawnFinalized. LateUpdate keeps that marker on the
 * bullet, and OnDespawn removes it.
 */
using System;
using UnityEngine;
using Mirror;

[RequireComponent(typeof(Bullet))]
public class BulletDestroyModule_Explode : BulletDestroyModule
{
    public enum EExplosionShape
    {
        Circle,
        Ellipse
    }

    /// <summary>
    /// Set once the warning countdown fires, which stops further countdown. SetMoveModule resets
    /// it, so every new move module starts a fresh countdown.
    /// </summary>
    private bool warningActivated = false;
    public EDamageElementalType elementalType;
    public Color chaosDamageColor = Color.white;
    public Vector2 explodeOffset;

    [Header("Explosion Shape")]
    public EExplosionShape explosionShape = EExplosionShape.Ellipse;
    public float explodeRadius;
    public EDamageType explosionDamageType = EDamageType.Projectile;
    public bool showExplosionAOEWarning = false;

    [Header("Flame Ground")]
    public float flameGroundRadius = 0;

    [Header("Shake")]
    public bool shakeCameraOnExplode = false;
    public EShakeCameraType shakeType;
    public Vector2 shakeVelocity;
    public float shakeTime;

    [Header("Bullet Spread")]
    public GameObject bulletPrefab;
    public float spreadDeltaAngle = 120;
    public float spreadOffset = 0;
    public float angleError = 20;

    /// <summary>
    /// The fixed buffer of 20 caps how many colliders one explosion can reach, because
    /// CircleCastNonAlloc never writes past the array's length.
    /// </summary>
    RaycastHit2D[] allocatedHits = new RaycastHit2D[20];

    private UI_AOEWarning aoeWarningObject;

    /// <summary>
    /// This starting length is replaced in SetMoveModule before the countdown matters.
    /// </summary>
    private Timer warningTimer = new Timer(1f);

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        if(explosionShape == EExplosionShape.Circle)
        {
            Gizmos.DrawWireSphere(transform.position + (Vector3)explodeOffset, explodeRadius);
        }
        else
        {
            // Matches the ellipse test in OnDestroyRequestReceived, where vertical distance counts
            // double.
            GizmosExtensions.DrawEllipse(transform.position + (Vector3)explodeOffset, explodeRadius);
        }
    }

    private void Update()
    {
        // Only the server counts down. Clients learn about the warning through RpcWarningActivate.
        if (!Bullet.isServer)
            return;

        if (!warningActivated)
        {
            float timerAddValue = 0;

            if (MoveModule.destroyOnGrounded)
            {
                // A bullet that explodes on landing only counts down once grounded, or once the
                // timer value is under 0.1 and its height is below 10. In the air it stays paused.
                if (MoveModule.TopdownRigidbody.IsGrounded || (warningTimer.time < 0.1f && MoveModule.TopdownRigidbody.YPosition < 10))
                    timerAddValue = Time.deltaTime;
            }
            else if (!MoveModule.destroyOnGrounded)
            {
                timerAddValue = Time.deltaTime;
            }

            // Update reports completion through its return value. From then on warningActivated
            // keeps this block from running again.
            if(warningTimer.Update(timerAddValue))
            {
                warningActivated = true;

                if (showExplosionAOEWarning)
                    RpcWarningActivate();
            }
        }
    }

    [ClientRpc]
    void RpcWarningActivate()
    {
        // Only clients that built a marker in RpcCreateExplosionWarning hold one. Its timer scale
        // was left at 0 there, and setting it to 1 lets the marker animate.
        if(aoeWarningObject)
        {
            aoeWarningObject.timerScale = 1;
        }
    }

    private void LateUpdate()
    {
        if(aoeWarningObject)
        {
            // Pins both ends of the marker to the bullet each frame, so it follows a moving
            // bullet.
            aoeWarningObject.SetFromPosition(transform.position);
            aoeWarningObject.SetToPosition(transform.position);

            // Drops the reference once the marker is no longer spawned, so OnDespawn will not
            // despawn it a second time.
            if (!aoeWarningObject.IsSpawned)
                aoeWarningObject = null;
        }
    }

    public override void SetMoveModule(BulletMoveModule moveModule)
    {
        base.SetMoveModule(moveModule);

        warningActivated = false;

        if (moveModule.destroyOnTime)
        {
            // The warning fires half a second before the timed destroy. For example, a destroy
            // time of 2 gives 1.5.
            warningTimer.time = moveModule.destroyTimer.time - 0.5f;
        }
        else
        {
            warningTimer.time = 0;
        }

        // Keeps the length at least 0.03. A destroy time of 0.3 gives -0.2, which becomes 0.03,
        // and non-timed bullets also end up at 0.03.
        if (warningTimer.time < 0.03f)
            warningTimer.time = 0.03f;
    }

    public override void OnSpawnFinalized()
    {
        if(showExplosionAOEWarning)
        {
            RpcCreateExplosionWarning(Bullet.NetworkOwner);
        }
    }

    [ClientRpc]
    void RpcCreateExplosionWarning(UnitAvatar owner)
    {
        // The marker is drawn when no CombatManager exists, or when it says this owner's attack
        // warnings are visible.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(owner))
        {
            if (explosionShape == EExplosionShape.Ellipse)
            {
                // The marker starts at the bullet's position without explodeOffset. Its from and
                // to points are the same, so it marks an area rather than a line.
                aoeWarningObject = AOEWarningFactory.CreateAoe_Ellipse(transform.position, transform.position, AOEWarningFactory.HostileWarningColor, explodeRadius, 0);
            }
            else
            {
                aoeWarningObject = AOEWarningFactory.CreateAoe_Circle(transform.position, transform.position, AOEWarningFactory.HostileWarningColor, explodeRadius, 0);
            }

            aoeWarningObject.timerScale = 0;
        }
    }
    public override void OnDestroyRequestReceived(bool forceDestroy)
    {
        if(!forceDestroy)
        {
            Vector2 pos = (Vector2)transform.position + explodeOffset;
            // A cast with zero distance and a zero direction acts as an overlap test of the circle
            // around the offset centre.
            int count = Physics2D.CircleCastNonAlloc(pos, explodeRadius, Vector2.zero, allocatedHits, 0, CombatManager.Topdown1FLayerMask);
            for (int i = 0; i < count; i++)
            {
                Vector2 dir = pos - (Vector2)allocatedHits[i].transform.position;

                if (explosionShape == EExplosionShape.Ellipse)
                {
                    // Doubling the y part halves the vertical reach. With a radius of 2, a target
                    // 1.5 units above is measured at 3 and skipped, while one 1.5 units to the
                    // side is kept. The circle shape skips this test and uses the cast alone.
                    dir.y *= 2;

                    if (dir.magnitude > explodeRadius)
                        continue;
                }

                var hits = allocatedHits[i].transform.GetComponent<Hitbox>();
                if (hits)
                {
                    CombatBehaviour hit = hits.GetCombatBehaviour(0);

                    if (hit)
                    {
                        // Knockback points from the bullet to the target. The hit point is the
                        // cast's contact point.
                        DamageInstance damage = DamageInstance.GetDamage(Bullet.NetworkOwner, Bullet.damageId, allocatedHits[i].point, Bullet.AttackableFactionLayers,
                        Bullet.Damage, explosionDamageType, Bullet.FromType, hit.transform.position - Bullet.transform.position, Bullet.StaggeringLevel, Bullet.ExternalForcePower);
                        damage.criticalChancePercent += Bullet.additionalCriticalChancePercent;
                        damage.criticalDamageRate += Bullet.additionalCriticalDamageRate;
                        // Adds the bonus as a percentage of the base. For example, 100 damage with
                        // a 25 percent bonus becomes 125.
                        damage.damage += damage.damage * Bullet.additionalDamagePercent / 100;
                        damage.ignoreDefense += Bullet.ignoreDefense;
                        damage.elementalType = elementalType;

                        if (damage.elementalType == EDamageElementalType.Chaos)
                        {
                            damage.SetCustomColor(true, chaosDamageColor);
                        }

                        var deal = hit.ApplyDamage(damage);

                        // On-attack callbacks run only when the hit result is Normal.
                        if (deal == CombatBehaviourHitResult.Normal)
                        {
                            Bullet.CallOnAttack(hit, damage, Bullet);
                        }
                    }
                }
            }

            if (shakeCameraOnExplode)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, shakeType, shakeVelocity, shakeTime, 1);
            }
            if (bulletPrefab && Bullet.MoveModule)
            {
                // The ring's base angle comes from the move module's end and begin positions,
                // rotated by spreadOffset.
                var angle = BratavexUtility.GetAngle(Bullet.MoveModule.EndPosition, Bullet.MoveModule.BeginPosition) + spreadOffset;
                // One child bullet is spawned per step. A step of 120 gives angles 0, 120 and 240,
                // so three bullets, and a step of 90 gives four.
                for (float i = 0.0f; i < 360.0f; i += spreadDeltaAngle)
                {
                    // Each bullet gets a random jitter of up to half of angleError either way, so
                    // 20 gives ±10 degrees.
                    var dir = BratavexUtility.GetVector3FromAngle(angle + i + UnityEngine.Random.Range(-angleError * 0.5f, angleError * 0.5f));
                    // Child bullets carry the parent's damage, owner and element, start at the
                    // explosion point and aim toward position plus dir.
                    Bullet.Pool.Spawn(bulletPrefab, transform.position,
                    Bullet.canBeTransparentOnMultiplayer, Bullet.FromType, Bullet.damageId, Bullet.Damage, 0, 0, Bullet.NetworkOwner, Bullet.NetworkOwner.GetHostileFactionLayers(Bullet.FromType), 0,
                    transform.position, transform.position + dir, null, null, 0, elementalType);
                }
            }
        }

        // The base destroy runs for both forced and unforced requests, after any explosion.
        base.OnDestroyRequestReceived(forceDestroy);
    }
    public override void OnDespawn()
    {
        base.OnDespawn();

        if(aoeWarningObject)
        {
            aoeWarningObject.Despawn();
            aoeWarningObject = null;
        }
    }
}
