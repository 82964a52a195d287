/*
 * A unit that deals contact damage, leaves flame trails while it moves and splits into weaker
 * children when it dies. On the server, each attackTimer tick runs a small circle cast and damages
 * every combat behaviour whose hitbox it touches, provided the unit can move and is grounded. The
 * server also mirrors IsInputReceived into the synced trailAttack flag. Every client then spawns
 * trail flames on trailAttackTimer, and only instances made on the host deal damage. MoveUpdate
 * adds an accelerating velocity of its own. OnDie, subscribed only on the server, spawns
 * childCount children that copy the parent's faction and movement limits.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_Slime : UnitAvatar
{
    [Header("Child")]
    public int childCount;
    public GameObject childUnitPrefab;

    [Header("Slime")]
    public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();

    public float attackRadius = 0.5f;
    public Timer attackTimer = new Timer(0.3f);
    /// <summary>
    /// One static buffer is shared by every slime. It holds 10 results, so hits beyond 10 in one
    /// cast are dropped.
    /// </summary>
    private static RaycastHit2D[] hits = new RaycastHit2D[10];

    public float childPopupVelocity = 4f;

    [Header("Move")]
    public float accelerationSpeed = 10f;
    private Vector3 movingVelocity = Vector3.zero;

    [Header("Trail Attack")]
    [SyncVar]
    public bool trailAttack = false;
    public bool NetworktrailAttack { get => trailAttack; set => GeneratedSyncVarSetter(value, ref trailAttack, 1uL, null); }
    public Timer trailAttackTimer = new Timer(1f);
    public SimpleFlame trailPrefab;
    /// <summary>
    /// Gives trail damage as a fraction of standard damage; 0.5 with standard damage 20 gives 10.
    /// </summary>
    public float trailAttackRatio = 0.5f;
    private List<SimpleFlame> trailList = new List<SimpleFlame>();

    public override void OnStartServer()
    {
        base.OnStartServer();
        OnDie += OnDieHandler;
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        OnDie -= OnDieHandler;
    }

    protected override void Update()
    {
        base.Update();
        if (isServer)
        {
            if (!IsDead)
            {
                if (attackTimer.Update(Time.deltaTime))
                {
                    if (!CanMove)
                    {
                        // These early returns leave Update entirely for that frame, skipping the
                        // trail sync and the client trail spawn too.
                        return;
                    }
                    if(!TopdownRigidbody.IsGrounded)
                    {
                        return;
                    }
                    // An offset of 0.125 upward, a zero direction and a zero distance make this an
                    // overlap test at the slime's position.
                    var count = Physics2D.CircleCastNonAlloc((Vector2)transform.position + new Vector2(0f, 0.125f), attackRadius, default(Vector2), hits, 0f, CombatManager.Topdown1FLayerMask);
                    for (int i = 0; i < count; i++)
                    {
                        var hitbox = hits[i].transform.GetComponent<Hitbox>();
                        var behaviour = hitbox != null ? hitbox.GetCombatBehaviour() : null;
                        if (behaviour)
                        {
                            var damageInstance = DamageInstance.GetDamage(this, "BasicAttack", hits[i].point, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(), EDamageType.Slice, EDamageFromType.DirectAttack, Vector2.zero, 0, 0.1f);
                            behaviour.ApplyDamage(damageInstance);
                        }
                    }
                }
                // The flag is written only when it changes, so the sync var is not marked dirty
                // every frame.
                if(trailAttack != IsInputReceived)
                {
                    NetworktrailAttack = IsInputReceived;
                }
            }
            else
            {
                if (trailAttack)
                {
                    NetworktrailAttack = false;
                }
            }
        }
        if(isClient)
        {
            // Each client, host included, spawns its own trail instances locally.
            if (trailAttack && trailAttackTimer.Update(Time.deltaTime))
            {
                CreateTrail(transform.position);
            }
        }
    }
    [Client]
    public void CreateTrail(Vector3 position)
    {
        if (trailPrefab)
        {
            var instance = Instantiate(trailPrefab, position, Quaternion.identity);
            trailList.Add(instance);
            if (isServer)
            {
                // Only a host, which is both client and server, makes damaging trails; pure
                // clients get visual copies.
                instance.TurnOnAttack(this, RequestStandardDamage() * trailAttackRatio);
            }
        }
    }

    protected override Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        if (IsInputReceived)
        {
            // With speed 2, acceleration 10, dt 0.02 and input (1,0), velocity grows by 0.4 per
            // frame and hits the cap of 2 after 5 frames.
            var speed = moveSpeed * moveSpeedMultiplier;
            movingVelocity += speed * accelerationSpeed * Time.deltaTime * (Vector3)Input;
            if (movingVelocity.sqrMagnitude > speed * speed)
            {
                movingVelocity = movingVelocity.normalized * speed;
            }
        }
        else
        {
            // Without input, the added velocity drops toward zero at 30 units per second.
            movingVelocity = Vector3.MoveTowards(movingVelocity, Vector3.zero, 30f * Time.deltaTime);
        }
        return currentVelocity + movingVelocity * Time.deltaTime;
    }

    protected override void DieClientside()
    {
        base.DieClientside();
        if (breakFxFragments.Count > 0)
        {
            foreach (var fragment in breakFxFragments)
            {
                fragment.transform.SetParent(transform.parent);
                fragment.gameObject.SetActive(true);
            }
        }
        // Trails end on death. OnDestroy repeats this for a destroy without a death, and the Clear
        // here makes that second pass a no-op.
        if (trailList.Count > 0)
        {
            foreach (var trail in trailList)
            {
                // Unity's null check also skips trails that were already destroyed.
                if (trail != null && trail.gameObject != null)
                {
                    trail.End();
                }
            }
            trailList.Clear();
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (trailList.Count > 0)
        {
            foreach (var trail in trailList)
            {
                if (trail != null && trail.gameObject != null)
                {
                    trail.End();
                }
            }
            trailList.Clear();
        }
    }

    private void OnDieHandler(DamageInstance diedFrom)
    {
        SummonUnit();
    }

    [Server]
    private void SummonUnit()
    {
        if (isServer == false)
        {
            return;
        }
        // Each child is spawned before it is configured. It takes 20% of maxHp, half the attack
        // truncated, and a fully healed bar: maxHp 100 and attack 15 give 20 HP and 7 attack. Its
        // ID is randomID + i, and it gets a random push and 0.5 s of invulnerability.
        for (int i = 0; i < childCount; i++)
        {
            var childObj = Instantiate(childUnitPrefab, transform.position, Quaternion.identity, transform.parent);
            NetworkServer.Spawn(childObj);
            var child = childObj.GetComponent<UnitAI_NewBasic>();
            child.Avatar.ChangeFaction(faction);
            child.Avatar.SetRandomID(randomID + i);
            var childHp = maxHp * 0.2f;
            child.Avatar.NetworkmaxHp = childHp;
            child.Avatar.Networkattack = (int)(attack * 0.5f);
            child.Avatar.NetworkmoveSpeedMultiplier = moveSpeedMultiplier;
            child.Avatar.HealPercent(100f, true);
            child.Avatar.ForceAimToPosition((Vector2)transform.position + Random.insideUnitCircle * 0.5f);
            child.Avatar.TopdownRigidbody.SetExternalForce(Random.insideUnitCircle * childPopupVelocity);
            child.Avatar.StartHitFeedback(5, 1f, 999f);
            child.Avatar.StartTempInvulnerable(0.5f);
            // Copies whichever of the parent's 5 prevent-area slots are active, so children keep
            // the same position limits.
            for(int j=0;j<5;j++)
            {
                if (TopdownRigidbody.isPreventPosition[j])
                {
                    child.Avatar.TopdownRigidbody.PreventPosition(j, TopdownRigidbody.preventAreaBottomLeft[j], TopdownRigidbody.preventAreaTopRight[j]);
                }
            }
            var addon = childObj.AddComponent<UnitAddon_TimedHPDecay>();
            // Uses the child's MaxHp after NetworkmaxHp was set, so a 20 HP child gets a decayHp
            // of 100.
            addon.decayHp = child.Avatar.MaxHp * 5f;
        }
    }
}
