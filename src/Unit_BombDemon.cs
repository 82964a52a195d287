/*
 * Defines a unit that turns a lethal hit into a delayed explosion. It stays at minimal health,
 * becomes invulnerable, slows down and shows a circular warning. The server-side damage hook
 * detects the lethal hit, and StartExplode sets a synced flag that moves the animation FSM from
 * IDLE through the explode phases. Explode plays its effects on every peer that calls it, while
 * death and area damage happen only on the server. Movement uses a persistent velocity that
 * accelerates with input and is capped by move speed.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_BombDemon : UnitAvatar
{
    [Header("Explosion")]
    public GameObject explosionFxPrefab;
    public float explosionRadius = 1.5f;
    public Vector2 explosionOffset = Vector2.zero;
    public Vector2 cameraShaking = Vector2.up;
    public float cameraShakingTime = 0.2f;
    public float explosionWarningTime = 3f;
    [Header("Move")]
    public float accelerationSpeed = 3f;
    public float explodeMoveSpeedMultiplier = 0.5f;
    public float wanderMoveSpeedMultiplier = 5f;
    [SyncVar]
    public bool isExploding;
    /// <summary>
    /// Static overlap buffer shared by all instances; explosions report at most 20 colliders.
    /// </summary>
    private static Collider2D[] colliders = new Collider2D[20];
    private UI_AOEWarning warningInstance;
    /// <summary>
    /// Kept across frames so movement builds up and decays instead of snapping.
    /// </summary>
    private Vector3 movingVelocity = Vector3.zero;
    
    public bool IsExploding => isExploding;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(((Component) this).transform.position + (Vector3)explosionOffset, explosionRadius);
    }

    protected override void Awake()
    {
        base.Awake();
        OnDamagedServerside += DamageCheck;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // warningInstance is only set by the client RPC, so this and the Update check do nothing
        // where no warning was created.
        if (!warningInstance)
            return;
        if (warningInstance.IsSpawned)
            warningInstance.Despawn();
        warningInstance = null;
    }

    protected override void Update()
    {
        base.Update();
        if (!warningInstance)
            return;
        // The reference is dropped once the warning is no longer spawned; otherwise the warning is
        // kept centred on the explosion point.
        if (!warningInstance.IsSpawned)
            warningInstance = null;
        else
            ((Component) warningInstance).transform.position = ((Component) this).transform.position + (Vector3)explosionOffset;
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> transitionMetadataList = base.SetAnimationTransition();
        // isExploding is a SyncVar, so clients' FSMs also take this transition when the server
        // sets it.
        transitionMetadataList.Add(new FSMTransitionMetadata("IDLE", "EXPLODE", new FSMTransitionCriteria(() => isExploding), false));
        transitionMetadataList.Add(new FSMTransitionMetadata("EXPLODE", "EXPLODE_PHASE1", new FSMTransitionCriteria(() => true), true));
        transitionMetadataList.Add(new FSMTransitionMetadata("EXPLODE_PHASE1", "EXPLODE_PHASE2", new FSMTransitionCriteria(() => true), true));
        return transitionMetadataList;
    }

    protected void DamageCheck(DamageInstance damage)
    {
        // Only damage that left hp at zero or below is intercepted.
        if ((double) hp > 0.0)
            return;
        // Holding hp just above zero keeps the unit alive until it explodes; further lethal hits
        // while exploding only reset hp.
        hp = 0.01f;
        if (isExploding)
            return;
        StartExplode();
    }

    [Server]
    public void StartExplode()
    {
        // The guard keeps the targetability counter and speed from being reduced twice.
        if (isExploding)
            return;
        isExploding = true;
        canBeTarget = (sbyte) (canBeTarget - 1);
        // Example: a multiplier of 1 with the default 0.5 becomes 0.5, halving speed while the
        // explosion is pending.
        NetworkmoveSpeedMultiplier = moveSpeedMultiplier * explodeMoveSpeedMultiplier;
        StartInvulnerable();
        RpcCreateExplosionWarning();
    }

    [ClientRpc]
    public void RpcCreateExplosionWarning()
    {
        // The warning is shown when no CombatManager exists or when it reports the warning as
        // visible.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            warningInstance = AOEWarningFactory.CreateAoe_Circle(((Component) this).transform.position + (Vector3) explosionOffset, ((Component) this).transform.position + (Vector3) explosionOffset, (Color) AOEWarningFactory.HostileWarningColor, explosionRadius, explosionWarningTime);
            UI_AOEWarning_Circle component;
            if (((Component) warningInstance).TryGetComponent<UI_AOEWarning_Circle>(out component))
                component.SetCustomMode("112x112");
        }
    }

    public void Explode()
    {
        if (explosionFxPrefab)
            SpriteFx.Pool.Spawn(explosionFxPrefab, ((Component) this).transform.position, (GameObject) null);
        GameCamera.Instance.targetTracker.CreateCameraShaking(((Component) this).transform.position, EShakeCameraType.Impact, cameraShaking, cameraShakingTime, 1f);
        // Effects and camera shake run on whichever peer calls Explode; the rest runs only on the
        // server.
        if (!isServer)
            return;
        StopInvulnerable();
        ForceDie();
        movingVelocity = Vector3.zero;
        int num = Physics2D.OverlapCircleNonAlloc(((Component) this).transform.position + (Vector3) explosionOffset, explosionRadius, colliders, CombatManager.Topdown1FLayerMask);
        for (int index = 0; index < num; ++index)
        {
            if (colliders[index].TryGetComponent(out Hitbox hitbox))
            {
                CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour(0);
                if (combatBehaviour)
                {
                    // Each target takes the full standard damage, pushed along the direction from
                    // the bomb to the target.
                    DamageInstance damage = DamageInstance.GetDamage(this, "BasicAttack", ((Component) combatBehaviour).transform.position, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(), EDamageType.Slice, EDamageFromType.DirectAttack, (Vector2) (((Component) combatBehaviour).transform.position - ((Component) this).transform.position).normalized, 25, 1f);
                    combatBehaviour.ApplyDamage(damage);
                }
            }
        }
    }

    protected override Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (IsInputReceived)
        {
            float num = moveSpeed * moveSpeedMultiplier;
            // Example: with moveSpeed 2, a multiplier of 1, acceleration 3 and a unit-length
            // Input, velocity grows by 6 per second and reaches the cap of 2 after about 0.33 s.
            movingVelocity += num * accelerationSpeed * Time.deltaTime * (Vector3) Input;
            if ((double) movingVelocity.sqrMagnitude > (double) num * (double) num)
                movingVelocity = movingVelocity.normalized * num;
        }
        else
            movingVelocity = Vector3.MoveTowards(movingVelocity, Vector3.zero, 30f * Time.deltaTime);
        // Without input, velocity decays toward zero at 30 units per second. The result adds this
        // frame's displacement to the incoming velocity.
        return currentVelocity + movingVelocity * Time.deltaTime;
    }

    public void SetWandering(bool value)
    {
        if (value)
        {
            lookAtAimedDir = false;
            // Setting the multiplier directly to 5 replaces any earlier value, including the
            // exploding slowdown; turning wandering off restores 1.
            NetworkmoveSpeedMultiplier = wanderMoveSpeedMultiplier;
        }
        else
        {
            lookAtAimedDir = true;
            NetworkmoveSpeedMultiplier = 1f;
        }
    }
}
