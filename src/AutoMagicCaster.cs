/*
 * Runs on the server as a companion that trails its owner and casts the owner's magic charm at the
 * nearest hostile unit. Each frame it is either casting or idle. While casting it waits on
 * currentCastingTimer, fires the charm at the latched target position and hands the spawned skill
 * to the slot. While idle it retargets when refreshEnemyTimer fires and starts a cast when the
 * slot is ready and castIntervalTimer fires. It also keeps moving toward the owner. Initialize
 * must supply owner and charm before anything happens, and OnStartServer randomises spacing so
 * several casters spread out.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// 自动施法器
/// </summary>
public class AutoMagicCaster : NetworkBehaviour
{
    /// <summary>
    /// Source of the cast magic; when null, Initialize leaves slot null and Update never starts a
    /// cast.
    /// </summary>
    public Charm_Magic magicCharm;
    /// <summary>
    /// Ammo and in-use state built from magicCharm in Initialize; a cast only starts when it has
    /// ammo and is not in use.
    /// </summary>
    private EquippedMagicInstance slot;

    public UnitAvatar owner;
    /// <summary>
    /// Chosen only when refreshEnemyTimer fires, so the same target is kept between refreshes even
    /// if a closer one appears.
    /// </summary>
    private UnitAvatar aimedEnemy;

    private Timer refreshEnemyTimer = new Timer(1.3f);
    public Timer castIntervalTimer = new Timer(4f);
    /// <summary>
    /// Updated every idle frame the target lives; during a cast it stays frozen, so the skill lands
    /// where the target was when casting began.
    /// </summary>
    private Vector3 castingPosition = Vector3.zero;

    [Header("Casting")]
    private bool isCasting;
    private Timer currentCastingTimer = new Timer(0.6f);
    private SpriteFxAnimation_MagicCircle currentCastingCircle;

    /// <summary>
    /// Replaced in OnStartServer by a random value between 0.25 and 1.5.
    /// </summary>
    private float randomRangeLimitation = 1f;
    private float speed = 5f;

    private Vector3 randomOffset = Vector3.zero;

    public TopdownActorRenderingMetadata TopdownActor;

    /// <summary>
    /// Together with the NetworkServer.active check, movement, targeting and casting happen only on
    /// the server.
    /// </summary>
    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // During a cast the caster neither moves nor retargets.
        if (isCasting)
        {
            if (currentCastingTimer.Update(Time.deltaTime))
            {
                isCasting = false;
                ActiveSkill spawnedSkill = magicCharm.FireCasting(transform.position, castingPosition, TopdownActor.CenterYPos, 1);
                slot.Use(spawnedSkill);
                // Unparents the circle so it stays at the cast spot instead of following the
                // caster, flags it to end and drops the reference.
                if (currentCastingCircle)
                {
                    currentCastingCircle.FX.SetParent(null);
                    currentCastingCircle.EndRequest = true;
                    currentCastingCircle = null;
                }
            }
        }
        else
        {
            if (slot != null)
            {
                slot.Update(0);
            }

            // With no owner or a dead owner the caster freezes in place and never casts.
            if (owner && !owner.IsDead)
            {
                if (refreshEnemyTimer.Update(Time.deltaTime))
                {
                    aimedEnemy = SearchTarget();
                }

                if (aimedEnemy && !aimedEnemy.IsDead)
                {
                    castingPosition = aimedEnemy.transform.position;

                    // The interval timer only advances while a live target exists and the slot is
                    // ready, so its countdown pauses otherwise.
                    if (slot != null && slot.HasAnyAmmo && !slot.CurrentUsing)
                    {
                        if (castIntervalTimer.Update(Time.deltaTime))
                        {
                            isCasting = true;

                            SpriteFx fx;
                            // A per-magic circle name takes precedence over the default circle for
                            // the magic's major class.
                            if (!string.IsNullOrEmpty(magicCharm.ContainedMagic.castingCircleOverride))
                            {
                                fx = SpriteFx.Pool.Spawn(magicCharm.ContainedMagic.castingCircleOverride, transform.position + new Vector3(0f, 0.001f));
                            }
                            else
                            {
                                fx = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(magicCharm.ContainedMagic.GetMajorClass()), transform.position + new Vector3(0f, 0.001f));
                            }

                            // Parented so the circle moves with the caster during the cast; it is
                            // only tracked for ending when its animation is a
                            // SpriteFxAnimation_MagicCircle.
                            fx.SetParent(transform);
                            fx.SetBodyYPos(TopdownActor.CenterYPos);
                            if (fx.overrideAnimationTransition)
                            {
                                currentCastingCircle = fx.overrideAnimationTransition as SpriteFxAnimation_MagicCircle;
                            }
                        }
                    }
                }

                // Subtracting the unit vector makes the step length distance minus one: at
                // distance 3 and speed 5 the caster moves 10 units per second, slowing as it nears
                // one unit from the target point, and it stops outright inside
                // randomRangeLimitation.
                Vector3 moveDir = owner.transform.position + randomOffset - transform.position;

                if (moveDir.magnitude < randomRangeLimitation)
                {
                    moveDir = Vector3.zero;
                }
                else
                {
                    moveDir -= moveDir.normalized;
                }

                transform.position = transform.position + speed * Time.deltaTime * moveDir;

                // Faces the horizontal travel direction by flipping the sign of scale.x while
                // keeping its size; with no horizontal motion the last facing is kept.
                if (Mathf.Abs(moveDir.x) > float.Epsilon)
                {
                    Vector3 scale = transform.localScale;
                    scale.x = Mathf.Sign(moveDir.x) * Mathf.Abs(scale.x);
                    transform.localScale = scale;
                }
            }
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Randomised per caster so several companions settle at different distances and speeds
        // around the owner.
        this.randomRangeLimitation = Random.Range(0.25f, 1.5f);
        this.speed = Random.Range(4f, 6f);
        randomOffset = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-0.3f, 0.3f));
    }

    /// <summary>
    /// Replaces slot on every call, discarding any previous ammo state.
    /// </summary>
    public void Initialize(UnitAvatar owner,Charm_Magic magicCharm)
    {
        this.owner = owner;
        this.magicCharm = magicCharm;
        if (magicCharm)
        {
            this.slot = new EquippedMagicInstance(magicCharm);
        }
        else
        {
            this.slot = null;
        }
    }

    /// <summary>
    /// Reused hit buffer; overlaps beyond 15 are ignored.
    /// </summary>
    private RaycastHit2D[] cachedSearchHits = new RaycastHit2D[15];

    /// <summary>
    /// Zero-distance 18 by 18 box cast acts as an overlap query around the caster; returns the
    /// nearest living unit other than the owner whose faction the owner treats as hostile, or null.
    /// </summary>
    private UnitAvatar SearchTarget()
    {
        Vector2 shootLineboxSize = new Vector2(18f, 18f);
        int count = Physics2D.BoxCastNonAlloc(transform.position, shootLineboxSize, 0f, Vector2.zero, cachedSearchHits, 0f, CombatManager.Topdown1FLayerMask);
        UnitAvatar closestAvatar = null;
        for (int i = 0; i < count; i++)
        {
            Transform hitTransform = cachedSearchHits[i].transform;
            var hitbox = hitTransform.GetComponent<Hitbox>();
            if (hitbox == null)
            {
                continue;
            }
            var hitBehaviour = hitbox.GetCombatBehaviour(0);
            if (hitBehaviour)
            {
                var avatar = hitBehaviour as UnitAvatar;
                if (avatar && !avatar.IsDead && avatar != owner && CombatManager.ContainsAttackableFaction(owner.GetHostileFactionLayers(EDamageFromType.None), avatar.faction))
                {
                    if (!closestAvatar)
                        closestAvatar = avatar;
                    else
                    {
                        // The current best distance is recomputed on every comparison instead of
                        // being cached.
                        float compareDistance = Vector3.Distance(closestAvatar.transform.position, transform.position);
                        if (Vector3.Distance(avatar.transform.position, transform.position) < compareDistance)
                        {
                            closestAvatar = avatar;
                        }
                    }
                }
            }
        }
        return closestAvatar;
    }
}
