/*
 * Runs the king's patterns on the server. Each public pattern hands a coroutine to RunPattern,
 * which refuses on clients, after death, or once trueDiePhase is above 0. It sets the synced
 * patternState for the pattern's duration, and the animator reads that state to switch between
 * IDLE and ACTION. RunPattern does not wait for a running pattern: a new call overwrites the
 * state, and the older coroutine leaves it alone when it ends. FurySwing and RandomDagger act at
 * once without a pattern, while SetStealth, CreateShadow and DestroyShadow handle visibility and
 * clones.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The panther rogue king boss. Its AI sequences the patterns; the body performs each move on the
/// server with patternState set while it lasts: a fury charge (during which FurySwing cuts once),
/// a slow shuriken, a spread of daggers in four fans, single daggers, and a basic slash. In
/// stealth it cannot be seen, targeted or hurt. Shadows are its clones, spawned and removed on its
/// AI's order. trueDiePhase tells the dying animation where it is: 0 alive, 1 dying, 2 dead.
/// </summary>
public class Unit_PantherRogueKing : UnitAvatar, IHardPatternUnit
{
    public enum EPatternState
    {
        None = 0,
        Fury,
        SlowShuriken,
        DaggerSpread,
        RandomDagger,
        BasicAttack
    }

    /// <summary>
    /// Synced current pattern; None when idle.
    /// </summary>
    [SyncVar] public EPatternState patternState;
    /// <summary>
    /// Any value above 0 forces the DIE animation and blocks new patterns.
    /// </summary>
    [SyncVar] public int trueDiePhase;
    [SyncVar] public bool isStealth;
    [SyncVar] public bool hardPatternActivated;

    public int NetworktrueDiePhase { get => trueDiePhase; set => trueDiePhase = value; }
    public bool HardPatternActivated { get => hardPatternActivated; set => hardPatternActivated = value; }

    [Header("Fury")]
    public float furySpeed = 16f;
    public float furyTime = 0.72f;
    public NewWeaponFireData furySwingFireData;

    [Header("Daggers")]
    public GameObject slowShurikenBulletPrefab;
    public GameObject daggerBulletPrefab;
    public int daggersPerFan = 3;
    public float fanAngle = 30f;
    public float throwDelay = 0.3f;

    [Header("Basic Attack")]
    public NewWeaponFireData basicAttackFireData;
    public float basicAttackDelay = 0.3f;

    [Header("Shadow")]
    public PantherRogueKingShadow shadowPrefab;

    /// <summary>
    /// Reset by each Fury call and set by the first FurySwing, so a charge cuts at most once.
    /// </summary>
    private bool furySwung;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("ANY", "DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        list.Add(new FSMTransitionMetadata("IDLE", "ACTION", new FSMTransitionCriteria(() => patternState != EPatternState.None)));
        list.Add(new FSMTransitionMetadata("ACTION", "IDLE", new FSMTransitionCriteria(() => patternState == EPatternState.None)));
        return list;
    }

    [Server]
    public void SetStealth(bool stealth)
    {
        // Repeated calls with the same value return here. This keeps the targetable counter and
        // invulnerability balanced: one decrement and one StartInvulnerable on entering stealth,
        // each undone once on leaving it.
        if (isStealth == stealth)
        {
            return;
        }
        isStealth = stealth;
        NetworkcanBeTarget += (sbyte)(stealth ? -1 : 1);
        if (stealth)
        {
            StartInvulnerable();
        }
        else
        {
            StopInvulnerable();
        }
        RpcSetStealth(stealth);
    }

    [ClientRpc]
    private void RpcSetStealth(bool stealth)
    {
        // Each client hides the body sprite and its shadow while stealthed and shows them again
        // afterwards.
        if (TopdownActor && TopdownActor.bodyRenderer)
        {
            TopdownActor.bodyRenderer.enabled = !stealth;
        }
        if (TopdownActor)
        {
            TopdownActor.SetActiveShadow(!stealth);
        }
    }

    private void RunPattern(EPatternState state, IEnumerator body)
    {
        if (!isServer || IsDead || trueDiePhase > 0)
        {
            return;
        }
        StartCoroutine(PatternCoroutine(state, body));
    }

    private IEnumerator PatternCoroutine(EPatternState state, IEnumerator body)
    {
        patternState = state;
        yield return body;
        // Clears only its own state; if another pattern started meanwhile, that pattern's state is
        // kept.
        if (patternState == state)
        {
            patternState = EPatternState.None;
        }
    }

    /// <summary>
    /// Daggers start at the body, with the standard damage times the multiplier.
    /// </summary>
    private void ThrowDagger(GameObject prefab, Vector3 to, float damageMultiplier)
    {
        if (!prefab || IsDead)
        {
            return;
        }
        Bullet.Pool.Spawn(prefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack",
            RequestStandardDamage() * damageMultiplier, 5, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack),
            TopdownActor.size.y * 0.5f, transform.position, to);
    }

    /// <summary>
    /// Charges along the direction for furyTime.
    /// </summary>
    [Server]
    public void Fury(Vector2 direction)
    {
        // Reset even if RunPattern then refuses. The direction is normalised, so the dash velocity
        // has exactly furySpeed as its magnitude, whatever the input length.
        furySwung = false;
        RunPattern(EPatternState.Fury, FuryCoroutine(direction.normalized));
    }

    private IEnumerator FuryCoroutine(Vector2 direction)
    {
        // The dash itself is handed to SetAttackDash. The coroutine only holds the Fury state for
        // the same furyTime, which is the window in which FurySwing is accepted.
        SetAttackDash(direction * furySpeed, EAttackDashCurveType.Uniform, furyTime);
        yield return new WaitForSeconds(furyTime);
    }

    /// <summary>
    /// The cut of a fury charge, once per charge.
    /// </summary>
    [Server]
    public void FurySwing()
    {
        if (patternState != EPatternState.Fury || furySwung || !furySwingFireData)
        {
            return;
        }
        furySwung = true;
        // 1.5× damage toward the current looking position.
        furySwingFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 1.5f, "BasicAttack", false, this,
            transform.position, CurrentLookingPosition, TopdownActor.size.y * 0.5f);
    }

    [Server]
    public void SlowShuriken()
    {
        // The lambda defers the aim: the shuriken goes where the king looks after throwDelay, not
        // where it looked when called.
        RunPattern(EPatternState.SlowShuriken, ThrowCoroutine(slowShurikenBulletPrefab, () => CurrentLookingPosition));
    }

    /// <summary>
    /// Throws a dagger at the position.
    /// </summary>
    [Server]
    public void RandomDagger(Vector3 targetPosition)
    {
        // Bypasses RunPattern: no pattern state and no delay, and it still fires while a pattern
        // runs. The dagger deals two thirds of standard damage.
        ForceAimToPosition(targetPosition);
        ThrowDagger(daggerBulletPrefab, targetPosition, 0.6666f);
    }

    private IEnumerator ThrowCoroutine(GameObject prefab, System.Func<Vector2> target)
    {
        yield return new WaitForSeconds(throwDelay);
        ThrowDagger(prefab, target(), 1f);
    }

    /// <summary>
    /// Four fans of daggers, one toward each quarter (0, 90, 180 and 270 degrees).
    /// </summary>
    [Server]
    public void DaggerSpread()
    {
        RunPattern(EPatternState.DaggerSpread, DaggerSpreadCoroutine());
    }

    private IEnumerator DaggerSpreadCoroutine()
    {
        yield return new WaitForSeconds(throwDelay);
        for (float baseAngle = 0; baseAngle < 360; baseAngle += 90)
        {
            for (int i = 0; i < daggersPerFan; i++)
            {
                // t runs from -0.5 to 0.5 across a fan: 3 daggers with fanAngle 30 give offsets of
                // -15, 0 and 15 degrees, 12 daggers in all. A one-dagger fan aims straight.
                float t = daggersPerFan > 1 ? (float)i / (daggersPerFan - 1) - 0.5f : 0f;
                Vector3 direction = BratavexUtility.GetVector3FromAngle(baseAngle + t * fanAngle);
                // Each dagger aims at a point 10 units out along its direction.
                ThrowDagger(daggerBulletPrefab, transform.position + direction * 10f, 0.6666f);
            }
        }
    }

    [Server]
    public void BasicAttack()
    {
        RunPattern(EPatternState.BasicAttack, BasicAttackCoroutine());
    }

    private IEnumerator BasicAttackCoroutine()
    {
        // Aim is captured before the wind-up, and basicAttackDelay is waited again after the
        // strike, so the pattern lasts twice that delay.
        Vector2 aimed = CurrentLookingPosition;
        yield return new WaitForSeconds(basicAttackDelay);
        if (basicAttackFireData && !IsDead)
        {
            basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                transform.position, aimed, TopdownActor.size.y * 0.5f);
        }
        yield return new WaitForSeconds(basicAttackDelay);
    }

    /// <summary>
    /// A clone that slides from the king to the position.
    /// </summary>
    [Server]
    public PantherRogueKingShadow CreateShadow(Vector2 position)
    {
        if (!shadowPrefab)
        {
            return null;
        }
        // Spawned at the king's position; targetPos and owner are set before NetworkServer.Spawn,
        // so their values go out with the spawn. Returns null when no prefab is set.
        var shadow = Instantiate(shadowPrefab, transform.position, Quaternion.identity);
        shadow.targetPos = position;
        shadow.Networkowner = this;
        NetworkServer.Spawn(shadow.gameObject);
        return shadow;
    }

    [Server]
    public void DestroyShadow(PantherRogueKingShadow shadow)
    {
        // A null or already destroyed shadow is ignored.
        if (shadow)
        {
            NetworkServer.Destroy(shadow.gameObject);
        }
    }
}
