/*
 * Spawns an effect once on start, moves with inertia, and fires a delayed laser at a target,
 * taking a small amount of damage itself each time it fires.
 */
using System.Collections;
using UnityEngine;

public class Unit_Amethyst : UnitAvatar
{
    public Color laserColor = new(0.871f, 0.447f, 1f, 1f);
    [Header("Laser")]
    public GameObject laserPrefab;
    public GameObject startFxPrefab;

    [Header("Move")]
    public float accelerationSpeed = 3f;
    private Vector3 movingVelocity = Vector3.zero;

    protected override void Start()
    {
        base.Start();
        if(startFxPrefab)
        {
            SpriteFx.Pool.Spawn(startFxPrefab, transform.position);
        }
    }

    /// <summary>
    /// While there is input, velocity grows by ms times accelerationSpeed per second and is capped
    /// at ms. With ms 4 and acceleration 3, full input reaches the cap in about 0.33 seconds.
    /// Without input, velocity drops by accelerationSpeed times 2 per second, which is not scaled
    /// by ms, so stopping from 4 takes about 0.67 seconds.
    /// </summary>
    protected override Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (IsInputReceived)
        {
            var ms = moveSpeed * moveSpeedMultiplier;

            movingVelocity += ms * accelerationSpeed * Time.deltaTime * (Vector3)Input;
            if (movingVelocity.sqrMagnitude > ms * ms)
            {
                movingVelocity = movingVelocity.normalized * ms;
            }
        }
        else
        {
            movingVelocity = Vector3.MoveTowards(movingVelocity, Vector3.zero, accelerationSpeed * 2f * Time.deltaTime);
        }

        // This frame's share of movingVelocity is added to the incoming value, not put in its
        // place.
        return currentVelocity + (movingVelocity * Time.deltaTime);
    }

    public void LaserAttack(UnitAvatar target)
    {
        StartCoroutine(LaserAttackCoroutine(target));
    }

    private IEnumerator LaserAttackCoroutine(UnitAvatar target)
    {
        yield return new WaitForSeconds(0.2f);
        // The target may have been destroyed during the 0.2 second wait, so it is checked again.
        if(target)
        {
            Vector2 targetPos;
            if (target.TopdownActor)
            {
                targetPos = target.TopdownActor.Position_Center;
            }
            else
            {
                targetPos = target.transform.position;
            }

            var b = Bullet.Pool.Spawn(laserPrefab, TopdownActor.Position_Center, true, EDamageFromType.DirectAttack, "Laser", RequestStandardDamage(),
                0, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, TopdownActor.Position_Center, targetPos);
            b.useCustomColorType = Bullet.ECustomColorType.Normal;
            b.customColor = laserColor;

            // Each laser shot costs the Amethyst 5 Slice damage, with no damage number shown.
            var damage = DamageInstance.GetDamage(null, "Self", transform.position, 4294967295L, 5f, EDamageType.Slice, EDamageFromType.None);
            damage.showDamage = false;
            ApplyDamage(damage);
        }
    }
}
