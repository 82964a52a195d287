/*
 * Drives a healer unit that, while alive, repeatedly heals nearby living creatures that are not
 * enemies, skipping itself and other units of its own type. It also keeps a translucent heal-area
 * sprite and ambient particles around itself. Each Update runs the base unit logic first. After
 * death it only fades the area sprite out. While alive it runs the heal tick, fades the sprite
 * back in and spawns particles. Healing is applied only on the server, but heal effects and
 * particles are spawned on every instance that runs Update.
 */
using UnityEngine;

public class Unit_LanternDemon : UnitAvatar
{
    [Header("Lantern Demon")]
    public float healPercent = 1f;
    public Timer healIntervalTimer = new Timer(0.25f);
    public Timer healFxTimer = new Timer(1.25f);
    public GameObject healFxPrefab;

    private RaycastHit2D[] cachedSearchHits = new RaycastHit2D[15];

    public SpriteRenderer healAreaSpriteRenderer;
    /// <summary>
    /// Alpha the area sprite had at Awake; the fade-in while alive stops at this value.
    /// </summary>
    private float healAreaAlpha;
    
    #region 버프 영역
    [Header("Heal Area")]
    public float healAreaRange = 6f;
    public float healAreaYScale = 0.85f;

    public GameObject healAreaParticlePrefab;
    public Timer healAreaParticleTimer = new Timer(0.8f);
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.red;

        Matrix4x4 prev = Gizmos.matrix;
        // Squashes the gizmo's local space vertically so the wire sphere draws as an ellipse, e.g.
        // radius 6 across and 5.1 tall with the defaults.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, healAreaYScale, 1));
        Gizmos.DrawWireSphere(Vector3.zero, healAreaRange);
        Gizmos.matrix = prev;
    }
    #endregion

    public override bool Weaved() => true;

    protected override void Awake()
    {
        base.Awake();
        // Read once here, so healAreaSpriteRenderer must be assigned before Awake runs.
        healAreaAlpha = healAreaSpriteRenderer.color.a;
    }
    protected override void Update()
    {
        base.Update();

        if (IsDead)
        {
            var col1 = healAreaSpriteRenderer.color;
            if (col1.a > 0f)
            {
                // Subtracting deltaTime fades one alpha unit per second, so a fully opaque area
                // disappears in one second; the clamp keeps alpha from going negative.
                col1.a -= Time.deltaTime;
                if (col1.a < 0f)
                {
                    col1.a = 0f;
                }
                healAreaSpriteRenderer.color = col1;
            }
        }
        else if(IsDead == false)
        {
            healFxTimer.AddTimer(Time.deltaTime);
            if (healIntervalTimer.Update(Time.deltaTime))
            {
                bool heal = false;
                foreach (var unit in CombatManager.Instance.AllCreatures)
                {
                    if(unit == null) continue;
                    if (unit == this) continue;
                    if(unit.IsDead) continue;
                    if(unit is Unit_LanternDemon) continue;
                    // Allies and neutral creatures pass; only a relation reported as Enemy is
                    // skipped.
                    if(RuntimeFactionManager.Instance.GetRelationBehaviour(faction, unit.faction, unit.attackableTargetSelector) == EFactionBehaviour.Enemy)
                        continue;

                    // Compares squared distances to avoid a square root: with range 6 a unit at
                    // offset (4,4) gives 32, under 36, and is healed, while one at (5,4) gives 41
                    // and is not.
                    if ((unit.transform.position - transform.position).sqrMagnitude > healAreaRange * healAreaRange)
                        continue;

                    heal = true;
                    if (isServer)
                    {
                        unit.HealPercent(healPercent, true);
                    }
                    
                    if (healFxTimer.Check() && healFxPrefab)
                    {
                        var i = SpriteFx.Pool.Spawn(healFxPrefab, unit.transform.position + new Vector3(0f, -0.001f), null);
                        // Parenting the effect to the healed unit makes it follow that unit as it
                        // moves.
                        i.SetParent(unit.transform);
                    }
                }

                if (heal)
                {
                    // After a unit in range is healed (on a client, shown healed), the effect timer
                    // is restarted so the next heal effect waits a full interval.
                    if (healFxTimer.Check())
                    {
                        healFxTimer.Ratio = 0f;
                    }
                }
            }

            var col2 = healAreaSpriteRenderer.color;
            if (col2.a < healAreaAlpha)
            {
                col2.a += Time.deltaTime;
                if (col2.a > healAreaAlpha)
                {
                    col2.a = healAreaAlpha;
                }
                healAreaSpriteRenderer.color = col2;
            }

            if (healAreaParticlePrefab)
            {
                if (healAreaParticleTimer.Update(Time.deltaTime))
                {
                    // 최소 1, 최대 2개.
                    var count = Random.Range(1, 3);
                    for (int i = 0; i < count; i++)
                    {
                        // Particles stay 2 units inside the edge, e.g. within radius 4 for range
                        // 6, and are flattened by healAreaYScale to match the drawn ellipse.
                        var rad = Random.insideUnitCircle * (healAreaRange - 2f);
                        rad.y *= healAreaYScale;
                        var position = transform.position + (Vector3) rad;

                        var particle = SpriteFx.Pool.Spawn(healAreaParticlePrefab, position, null);
                    }

                    // Restarting the timer at a random Ratio between 0 and 0.7 instead of zero
                    // staggers the bursts rather than firing on a fixed beat.
                    healAreaParticleTimer.Ratio = Random.Range(0f, 0.7f);
                }
            }
        }
    }
}
