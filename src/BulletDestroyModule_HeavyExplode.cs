/*
 * Makes a bullet explode when it is destroyed, running on the server. An unforced destroy request
 * damages combat behaviours whose hitboxes lie inside a circle or half-height ellipse, can shake
 * the camera, and can spawn a ring of child bullets before the base destroy. Damage uses the
 * bullet's base stats with this module's element and damage type, without the bullet's bonus
 * critical, percent or defence-ignore values. The client destroy visual also instantiates a
 * HeavyExplosionFxCreator. A warning timer set in SetMoveModule and advanced in Update sets the
 * timer scale of a held AOE warning marker.
 */
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;

[RequireComponent(typeof(Bullet))]
public class BulletDestroyModule_HeavyExplode : BulletDestroyModule
{
    public enum EExplosionShape
    {
        Circle,
        Ellipse
    }

    public HeavyExplosionFxCreator prefab;

    private bool warningActivated = false;
    public EDamageElementalType elementalType;
    public Vector2 explodeOffset;

    /// <summary>
    /// The starting length is replaced in SetMoveModule.
    /// </summary>
    private Timer warningTimer = new Timer(1f);

    [Header("Explosion Shape")]
    public EExplosionShape explosionShape = EExplosionShape.Ellipse;
    public float explodeRadius;
    public EDamageType explosionDamageType = EDamageType.Projectile;
    public bool showAOEWarning = true;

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
    /// The 20-slot buffer limits how many colliders one explosion can damage.
    /// </summary>
    RaycastHit2D[] allocatedHits = new RaycastHit2D[20];

    private UI_AOEWarning aoeWarningObject;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        if (explosionShape == EExplosionShape.Circle)
        {
            Gizmos.DrawWireSphere(transform.position + (Vector3)explodeOffset, explodeRadius);
        }
        else
        {
            GizmosExtensions.DrawEllipse(transform.position + (Vector3)explodeOffset, explodeRadius);
        }
    }

    private void Update()
    {
        if (!Bullet.isServer)
            return;

        if (!warningActivated)
        {
            float timerAddValue = 0;

            // A bullet that explodes on landing only counts down once grounded, or once the timer
            // value is under 0.1 and its height is below 10.
            if (MoveModule.destroyOnGrounded)
            {
                if (MoveModule.TopdownRigidbody.IsGrounded || (warningTimer.time < 0.1f && MoveModule.TopdownRigidbody.YPosition < 10))
                    timerAddValue = Time.deltaTime;
            }
            else if (!MoveModule.destroyOnGrounded)
            {
                timerAddValue = Time.deltaTime;
            }

            if (warningTimer.Update(timerAddValue))
            {
                warningActivated = true;
                // The timer scale is set directly on this instance rather than through an RPC.
                if (aoeWarningObject)
                {
                    aoeWarningObject.timerScale = 1;
                }
            }
        }
    }
    private void LateUpdate()
    {
        if (aoeWarningObject)
        {
            aoeWarningObject.SetFromPosition(transform.position);
            aoeWarningObject.SetToPosition(transform.position);

            // The reference is cleared once the marker is gone, so OnDespawn does not despawn it
            // twice.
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
            // The warning fires half a second before the timed destroy, with a floor of 0.03
            // applied below. For example, 0.4 becomes -0.1 and then 0.03.
            warningTimer.time = moveModule.destroyTimer.time - 0.5f;
        }
        else
        {
            warningTimer.time = 0;
        }

        if (warningTimer.time < 0.03f)
            warningTimer.time = 0.03f;
    }

    public override void CreateDestroyVisualOnClient(uint ownerNetId, bool canBeTransparentOnMultiplayer, Vector3 position, float height, float angle)
    {
        base.CreateDestroyVisualOnClient(ownerNetId, canBeTransparentOnMultiplayer, position, height, angle);

        // The heavy FX is created on top of whatever visual the base class makes, at the given
        // position with no rotation.
        Instantiate(prefab, position, Quaternion.identity);
    }

    public override void OnDestroyRequestReceived(bool forceDestroy)
    {
        if (!forceDestroy)
        {
            Vector2 pos = (Vector2)transform.position + explodeOffset;
            // A zero-distance cast works as an overlap of the circle centred at the offset point.
            int count = Physics2D.CircleCastNonAlloc(pos, explodeRadius, Vector2.zero, allocatedHits, 0, CombatManager.Topdown1FLayerMask);
            for (int i = 0; i < count; i++)
            {
                Vector2 dir = pos - (Vector2)allocatedHits[i].transform.position;

                if (explosionShape == EExplosionShape.Ellipse)
                {
                    // Doubling y halves the vertical reach. At radius 2, a target 1.2 units above
                    // measures 2.4 and is skipped.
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
                        // Knockback runs from bullet to target, and the hit point is the contact
                        // point.
                        DamageInstance damage = DamageInstance.GetDamage(Bullet.NetworkOwner, Bullet.damageId, allocatedHits[i].point, Bullet.AttackableFactionLayers,
                        Bullet.Damage, explosionDamageType, Bullet.FromType, hit.transform.position - Bullet.transform.position, Bullet.StaggeringLevel, Bullet.ExternalForcePower);

                        // Only the element is changed on the damage, with no extra modifiers.
                        damage.elementalType = elementalType;

                        var deal = hit.ApplyDamage(damage);

                        // On-attack callbacks run only for a Normal hit result.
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
                // The ring's base angle comes from the move module's end and begin positions plus
                // spreadOffset.
                var angle = BratavexUtility.GetAngle(Bullet.MoveModule.EndPosition, Bullet.MoveModule.BeginPosition) + spreadOffset;
                // A step of 120 spawns at 0, 120 and 240 degrees, each with a jitter of up to half
                // of angleError either way.
                for (float i = 0.0f; i < 360.0f; i += spreadDeltaAngle)
                {
                    var dir = BratavexUtility.GetVector3FromAngle(angle + i + UnityEngine.Random.Range(-angleError * 0.5f, angleError * 0.5f));
                    Bullet.Pool.Spawn(bulletPrefab, transform.position,
                    Bullet.canBeTransparentOnMultiplayer, Bullet.FromType, Bullet.damageId, Bullet.Damage, 0, 0, Bullet.NetworkOwner, Bullet.NetworkOwner.GetHostileFactionLayers(Bullet.FromType), 0,
                    transform.position, transform.position + dir, null, null, 0, elementalType);
                }
            }
        }

        // The base destroy runs for forced and unforced requests alike.
        base.OnDestroyRequestReceived(forceDestroy);
    }
    public override void OnDespawn()
    {
        base.OnDespawn();

        if (aoeWarningObject)
        {
            aoeWarningObject.Despawn();
            aoeWarningObject = null;
        }
    }
}
