using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The library guard boss. Each pattern runs on the server as one action with its state set for
/// the whole action (the AI starts no other pattern meanwhile, and chases during Chakram only).
/// The ordered explosion of the hard pattern runs beside the others. trueDiePhase tells the
/// dying animation where it is: 0 alive, 1 dying, 2 dead.
/// </summary>
public class Unit_LibraryGuard : UnitAvatar
{
    public enum EState
    {
        None = 0,
        SpinDash,
        Laser,
        JumpAttack,
        Chakram,
        FireBall,
        ZigzagBullet
    }

    [SyncVar] public EState currentState;
    [SyncVar] public int trueDiePhase;

    public int NetworktrueDiePhase { get => trueDiePhase; set => trueDiePhase = value; }
    public EState NetworkcurrentState { get => currentState; set => currentState = value; }

    [Header("Spin Dash")]
    public NewWeaponFireData spinDashFireData;
    public float spinDashDistance = 6f;
    public float spinDashTime = 0.6f;
    public int spinDashHits = 4;

    [Header("Laser")]
    public GameObject laserBulletPrefab;
    public float laserDelay = 0.8f;
    public float laserTime = 1.5f;

    [Header("Jump Attack")]
    public NewWeaponFireData jumpAttackFireData;
    public float jumpTime = 0.5f;
    public float jumpInterval = 0.4f;

    [Header("Chakram")]
    public GameObject chakramBulletPrefab;
    public float chakramTime = 2.5f;

    [Header("Fire Ball")]
    public GameObject fireBallBulletPrefab;
    public int fireBallCount = 5;
    public float fireBallSpread = 40f;
    public float fireBallDelay = 0.6f;

    [Header("Zigzag Bullet")]
    public float zigzagInterval = 0.35f;
    public int zigzagRounds = 3;

    [Header("Ordered Explosion")]
    public GameObject orderedExplosionBulletPrefab;
    public int orderedExplosionColumns = 6;
    public float orderedExplosionInterval = 0.25f;

    [Header("Recovery")]
    public float patternRecovery = 0.5f;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("ANY", "DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        list.Add(new FSMTransitionMetadata("IDLE", "ACTION", new FSMTransitionCriteria(() => currentState != EState.None)));
        list.Add(new FSMTransitionMetadata("ACTION", "IDLE", new FSMTransitionCriteria(() => currentState == EState.None)));
        return list;
    }

    private void RunPattern(EState state, IEnumerator body)
    {
        if (!isServer || currentState != EState.None || IsDead || trueDiePhase > 0)
        {
            return;
        }
        StartCoroutine(PatternCoroutine(state, body));
    }

    private IEnumerator PatternCoroutine(EState state, IEnumerator body)
    {
        NetworkcurrentState = state;
        yield return body;
        yield return new WaitForSeconds(patternRecovery);
        NetworkcurrentState = EState.None;
    }

    private void FireBullet(GameObject prefab, Vector3 from, Vector3 to, float damageMultiplier = 1f)
    {
        if (!prefab || IsDead)
        {
            return;
        }
        Bullet.Pool.Spawn(prefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * damageMultiplier,
            10, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), TopdownActor.size.y * 0.5f, from, to);
    }

    /// <summary>
    /// Spins along the given diagonal, hitting around itself a few times on the way.
    /// </summary>
    public void PatternSpinDash(Vector2 direction, UnitAvatar target)
    {
        RunPattern(EState.SpinDash, SpinDash(direction));
    }

    private IEnumerator SpinDash(Vector2 direction)
    {
        Vector2 step = direction.normalized * spinDashDistance / Mathf.Max(1, spinDashHits);
        for (int i = 0; i < spinDashHits && !IsDead; i++)
        {
            if (TopdownRigidbody)
            {
                TopdownRigidbody.SetExternalForce(step / (spinDashTime / Mathf.Max(1, spinDashHits)), true);
            }
            if (spinDashFireData)
            {
                spinDashFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                    transform.position, (Vector2)transform.position + step, TopdownActor.size.y * 0.5f);
            }
            yield return new WaitForSeconds(spinDashTime / Mathf.Max(1, spinDashHits));
        }
    }

    /// <summary>
    /// Moves to the firing spot, aims at the target and fires the laser after laserDelay.
    /// </summary>
    public void PatternLaser(UnitAvatar target, Vector2 firePosition)
    {
        RunPattern(EState.Laser, Laser(target, firePosition));
    }

    private IEnumerator Laser(UnitAvatar target, Vector2 firePosition)
    {
        ReqSetPosition(firePosition, true);
        if (target)
        {
            Aim(target.transform.position);
        }
        yield return new WaitForSeconds(laserDelay);
        Vector3 to = target ? target.transform.position : (Vector3)CurrentLookingPosition;
        FireBullet(laserBulletPrefab, transform.position, to, 1.5f);
        yield return new WaitForSeconds(laserTime);
    }

    /// <summary>
    /// Jumps onto the target count times in a row, striking on each landing.
    /// </summary>
    public void PatternJumpAttack(int count, UnitAvatar target)
    {
        RunPattern(EState.JumpAttack, JumpAttack(count, target));
    }

    private IEnumerator JumpAttack(int count, UnitAvatar target)
    {
        for (int i = 0; i < count && target && !IsDead; i++)
        {
            Vector2 jump = target.transform.position - transform.position;
            Aim(target.transform.position);
            if (TopdownRigidbody)
            {
                TopdownRigidbody.SetGravityVelocity(10f);
                TopdownRigidbody.SetExternalForce(jump / Mathf.Max(0.05f, jumpTime), true);
            }
            yield return new WaitForSeconds(jumpTime);
            if (jumpAttackFireData && !IsDead)
            {
                jumpAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                    transform.position, (Vector2)transform.position + jump.normalized, 0f);
            }
            yield return new WaitForSeconds(jumpInterval);
        }
    }

    /// <summary>
    /// Throws the chakram toward the point; the guard keeps chasing while it flies.
    /// </summary>
    public void PatternChakram(Vector2 position)
    {
        RunPattern(EState.Chakram, Chakram(position));
    }

    private IEnumerator Chakram(Vector2 position)
    {
        Aim(position);
        FireBullet(chakramBulletPrefab, transform.position, position);
        yield return new WaitForSeconds(chakramTime);
    }

    /// <summary>
    /// A fan of fireBallCount fireballs toward the point, fireBallSpread degrees wide.
    /// </summary>
    public void PatternFireBall(Vector3 targetPosition)
    {
        RunPattern(EState.FireBall, FireBall(targetPosition));
    }

    private IEnumerator FireBall(Vector3 targetPosition)
    {
        Aim(targetPosition);
        yield return new WaitForSeconds(fireBallDelay);
        float baseAngle = BratavexUtility.GetAngle(targetPosition - transform.position);
        for (int i = 0; i < fireBallCount; i++)
        {
            float t = fireBallCount > 1 ? (float)i / (fireBallCount - 1) - 0.5f : 0f;
            Vector3 direction = BratavexUtility.GetVector3FromAngle(baseAngle + t * fireBallSpread);
            FireBullet(fireBallBulletPrefab, transform.position, transform.position + direction * 10f);
        }
    }

    /// <summary>
    /// The wall guns rise and fire in turn, left and right alternating, for zigzagRounds rounds.
    /// </summary>
    public void PatternZigzagBullet(LibraryGuardZigzagGun[] left, LibraryGuardZigzagGun[] right)
    {
        RunPattern(EState.ZigzagBullet, ZigzagBullet(left, right));
    }

    private IEnumerator ZigzagBullet(LibraryGuardZigzagGun[] left, LibraryGuardZigzagGun[] right)
    {
        for (int round = 0; round < zigzagRounds && !IsDead; round++)
        {
            var guns = round % 2 == 0 ? left : right;
            foreach (var gun in guns)
            {
                if (gun && !IsDead)
                {
                    gun.Fire(this, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(), 1, null);
                }
            }
            yield return new WaitForSeconds(zigzagInterval);
        }
    }

    /// <summary>
    /// Columns of explosions sweep the arena from left to right, one column per interval, each at
    /// a random height. It runs beside the guard's other patterns.
    /// </summary>
    [Server]
    public void PatternOrderedExplosion(Vector3 bottomLeft, Vector3 topRight)
    {
        if (IsDead || trueDiePhase > 0)
        {
            return;
        }
        StartCoroutine(OrderedExplosion(bottomLeft, topRight));
    }

    private IEnumerator OrderedExplosion(Vector3 bottomLeft, Vector3 topRight)
    {
        for (int i = 0; i < orderedExplosionColumns && !IsDead; i++)
        {
            float x = Mathf.Lerp(bottomLeft.x, topRight.x, orderedExplosionColumns > 1 ? (float)i / (orderedExplosionColumns - 1) : 0.5f);
            var position = new Vector3(x, Random.Range(bottomLeft.y, topRight.y));
            FireBullet(orderedExplosionBulletPrefab, position, position);
            yield return new WaitForSeconds(orderedExplosionInterval);
        }
    }
}
