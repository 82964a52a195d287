/*
 * Delays one melee hit: Initialize sets the wait to activeTime, and Update spawns a single pooled
 * MeleeCollision aimed one unit along angle and then destroys itself. If the owner is gone or dead
 * first, it is destroyed without hitting.
 */
using UnityEngine;

public class FanaticDemonSamuraiAttack : MonoBehaviour
{
    public MeleeCollision collisionPrefab;

    int damage;
    long targetTeam;

    float angle;

    UnitAvatar owner;

    /// <summary>
    /// Initialize replaces this wait with activeTime.
    /// </summary>
    Timer delayTimer = new Timer(99f);

    public void Initialize(UnitAvatar owner, float angle, float activeTime, int damage, long targetTeam)
    {
        this.delayTimer.time = activeTime;
        this.owner = owner;
        this.angle = angle;

        this.damage = damage;
        this.targetTeam = targetTeam;
    }

    public void Update()
    {
        if (owner == null || owner.IsDead)
        {
            Destroy(this.gameObject);
            return;
        }

        if (delayTimer.Update(Time.deltaTime))
        {
            MeleeCollision.Pool.Spawn(collisionPrefab.gameObject
                , transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", damage, 25, 1f, owner, targetTeam, 0f, 
                transform.position, this.transform.position + BratavexUtility.GetVector3FromAngle(angle),
                null, null, 0f, EDamageElementalType.Physical, true);
            Destroy(this.gameObject);
        }
    }
}
