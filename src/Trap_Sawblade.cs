/*
 * Moves a floating sawblade along a looped path and damages hitboxes under it: movement and damage
 * run on the server, and clients get only the hit sound RPC. OnStartServer turns the `points`
 * offsets into world waypoints once. Update then raises or drops the blade body each frame, scales
 * travel speed by how high the blade floats, and runs a timed circle overlap that applies trap
 * damage. `isAvailable` is a synced flag: its setter marks it dirty and runs the hook that starts
 * the active sound, and the sprite animator switches state from it. Speed and points can be saved
 * to and loaded from XML.
 */
using Mirror;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

public class Trap_Sawblade : NetworkBehaviour, IXml, ITrap
{
    /// <summary>
    /// Offsets from the trap's spawn position, not world positions; OnStartServer adds each one to
    /// transform.position to build actualPoints.
    /// </summary>
    public Vector3[] points = new Vector3[]
    {
        new Vector3(0, 4, 0),
        new Vector3(4, 4, 0),
        new Vector3(4, 0, 0)
    };
    /// <summary>
    /// World-space waypoints filled only by OnStartServer. Index 0 is the spawn position, then one
    /// entry per points offset, so three offsets give four waypoints that Update visits in a loop.
    /// </summary>
    public List<Vector3> actualPoints = new List<Vector3>();
    /// <summary>
    /// World units per second at full float height; Update multiplies it by heightRatio.
    /// </summary>
    public float speed = 3.25f;

    [SyncVar(hook = nameof(HookValue))]
    public bool isAvailable;
    /// <summary>
    /// Writing through this property instead of the field registers the change under dirty bit 1
    /// and runs HookValue, so SetAvailable uses it.
    /// </summary>
    public bool NetworkisAvailable { get => isAvailable; set => GeneratedSyncVarSetter(value, ref isAvailable, 1uL, HookValue); }

    [Header("Attack")]
    public Vector2 offset = new Vector2(0.0f, 0.0f);
    public float attackRadius = 0.6f;
    public float damage = 10;
    public float attackDelay = 1.0f;
    /// <summary>
    /// Reused buffer for the attack overlap; at most 10 colliders are examined per attack and any
    /// extras are ignored.
    /// </summary>
    private Collider2D[] colliders = new Collider2D[10];
    /// <summary>
    /// Index into actualPoints of the waypoint currently being approached.
    /// </summary>
    private int currentPointIndex = 0;

    // FMOD
    public FMODUnity.StudioEventEmitter activeSoundEvent;
    public FMODUnity.EventReference attackSucceededSoundEvent;

    private float attackTimer;

    [Header("Sawblade")]
    public GameObject sawbladeBody;
    public Animator2D_SpriteRenderer sawbladeAnimator;
    /// <summary>
    /// Local y the body rises toward while active; it is also the divisor for heightRatio.
    /// </summary>
    public float floatingTargetHeight = 1.25f;
    /// <summary>
    /// Scales both the rise speed and the fall acceleration.
    /// </summary>
    public float floatingMultiplier = 2;
    /// <summary>
    /// Becomes true on the first frame the body rises while active, and false once it has settled
    /// at or below 0 while inactive; attacks run only while it is true.
    /// </summary>
    private bool isFloating = false;
    /// <summary>
    /// Vertical speed of the body in local units per second, integrated into localPosition.y at the
    /// end of Update.
    /// </summary>
    private float velocity = 0;

    public void SetAvailable(bool active)
    {
        NetworkisAvailable = active;
    }

    // Hook

    private void HookValue(bool oldValue, bool newValue)
    {
        // Plays only when the flag turns on; turning it off does not stop the emitter here.
        if (newValue == true && activeSoundEvent != null)
        {
            activeSoundEvent.Play();
        }
    }

    // Unity 에디터 기즈모 그리기
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + (Vector3)offset, attackRadius);

        for(int i = 0; i < points.Length; ++i)
        {
            Gizmos.DrawWireSphere(transform.position + points[i] + (Vector3)offset, attackRadius);
        }
    }

    private void Start()
    {
        // The animator state follows isAvailable, which clients receive through sync, so the
        // visual on/off matches the server without extra RPCs.
        sawbladeAnimator.SetTransition(new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "ACTIVE", new FSMTransitionCriteria(() => { return isAvailable; }), false),
            new FSMTransitionMetadata("ACTIVE", "IDLE", new FSMTransitionCriteria(() => { return !isAvailable; }), false),
        });
    }

    // Damege Checker

    public override void OnStartServer()
    {
        base.OnStartServer();
        // The spawn position goes first so that the loop brings the blade back to where it
        // started.
        actualPoints.Add(transform.position);

        foreach (Vector3 point in points)
        {
            actualPoints.Add(transform.position + point);
        }
    }

    private void Update()
    {
        // Clients skip all of this; from here they only receive the hit sound RPC.
        if (isServer)
        {
            Vector3 position = sawbladeBody.transform.localPosition;
            float currentHeight = position.y;
            float heightRatio;

            // While off or in peace mode, the body falls with acceleration -25 ×
            // floatingMultiplier (-50 units/s² with the default 2). Once its height is no longer
            // above 0, velocity is zeroed and attacks stop.
            if (isAvailable == false || CombatManager.Instance.PeaceMode == true)
            {
                if (currentHeight > 0)
                {
                    velocity += -25 * floatingMultiplier * Time.deltaTime;
                }
                else
                {
                    isFloating = false;
                    velocity = 0;
                }
            }
            else
            {
                float moveDistance = floatingTargetHeight - currentHeight;

                // Below target, speed is proportional to the remaining gap, so the rise eases out:
                // from height 0 with target 1.25 and multiplier 2 it starts at 2.5 units/s and
                // slows as it nears the target.
                if (currentHeight < floatingTargetHeight)
                {
                    velocity = moveDistance * floatingMultiplier;
                    isFloating = true;
                }
                else
                {
                    // Above target, gravity pulls the body back, so it settles around
                    // floatingTargetHeight.
                    velocity += -25 * floatingMultiplier * Time.deltaTime;
                }

                if (isFloating == true)
                {
                    attackTimer += Time.deltaTime;

                    // attackTimer resets only after an attack fires, so with attackDelay 1.0 every
                    // target in range is hit about once per second.
                    if (attackTimer >= attackDelay)
                    {
                        // The circle is centred on the trap transform plus offset, which is the
                        // point travelling along the path, not the raised body.
                        int count = Physics2D.OverlapCircleNonAlloc(transform.position + (Vector3)offset, attackRadius, colliders);

                        for (int i = 0; i < count; ++i)
                        {
                            if (colliders[i].TryGetComponent(out Hitbox hitbox) == true)
                            {
                                var combatBehaviour = hitbox.GetCombatBehaviour(0);

                                if (combatBehaviour)
                                {
                                    float finalDamage = damage;
                                    // The hard-mode TRAPDAMAGE value is a percentage added on top:
                                    // damage 10 with value 50 gives 15, and a negative value
                                    // lowers it.
                                    if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TRAPDAMAGE", out int value))
                                    {
                                        finalDamage += finalDamage * ((float)value / 100.0f);
                                    }
                                    var damageInstance = DamageInstance.GetDamage(null, nameof(Trap_Sawblade), transform.position, 0xffffffff, finalDamage, EDamageType.Slice, EDamageFromType.Trap, Vector2.zero, 1);
                                    // The body material is read before ApplyDamage and sent as an
                                    // int so the sound RPC can pass it to FMOD.
                                    var material = combatBehaviour.BodyMaterial;

                                    ECharacterHittedResult result = combatBehaviour.ApplyDamage(damageInstance);

                                    // The sound plays only when ApplyDamage reports Hitted; other
                                    // results stay silent.
                                    if (result == ECharacterHittedResult.Hitted)
                                    {
                                        RpcCreateAttackSound(transform.position, (int)material);
                                    }
                                }
                            }
                        }

                        attackTimer = 0.0f;
                    }
                }
            }

            // Height 0.625 with target 1.25 gives ratio 0.5, so the blade travels at half speed.
            // At height 0 it stands still, and above target the ratio exceeds 1.
            heightRatio = currentHeight / floatingTargetHeight;

            if(heightRatio > 0)
            {
                Vector3 targetPoint = actualPoints[currentPointIndex];

                // 목표 지점까지의 방향 계산
                Vector3 direction = (targetPoint - transform.position).normalized;

                // 현재 위치를 기준으로 목표 지점까지 이동
                transform.position += direction * speed * heightRatio * Time.deltaTime;

                // 목표 지점에 도달했을 때
                if (Vector3.Distance(transform.position, targetPoint) < 0.1f)
                {
                    // 다음 대상 지점으로 이동
                    currentPointIndex = (currentPointIndex + 1) % actualPoints.Count;
                }
            }

            // Applied after the path step and written back to the body's local position, so the
            // height changes independently of the path.
            position.y += velocity * Time.deltaTime;
            sawbladeBody.transform.localPosition = position;
        }
    }

    // Xml

    public XElement Export()
    {
        // Emits speed, then point{i}x/y/z for each offset, then pointsCount; Import looks children
        // up by name, so their order does not matter.
        var element = new XElement("trapSawblade");
        var speedElement = new XElement("speed", speed);
        element.Add(speedElement);
        var pointCount = new XElement("pointsCount", points.Length);

        for (int i = 0; i < points.Length; ++i)
        {
            var pointx = new XElement("point" + i + "x", points[i].x);
            var pointy = new XElement("point" + i + "y", points[i].y);
            var pointz = new XElement("point" + i + "z", points[i].z);
            element.Add(pointx);
            element.Add(pointy);
            element.Add(pointz);
        }

        element.Add(pointCount);
        return element;
    }

    public void Import(XElement element)
    {
        // Import expects a parent element that contains trapSawblade, while Export returns the
        // trapSawblade element itself, so the caller wraps it; without that child nothing changes.
        var sawBladeElement = element.Element("trapSawblade");

        if (sawBladeElement == null)
            return;

        var speedElement = sawBladeElement.Element("speed");

        // Invariant culture matches the culture-independent text XElement writes for floats; an
        // unparsable speed keeps the current value.
        if (speedElement != null && float.TryParse(speedElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float speedValue))
        {
            speed = speedValue;
        }

        var countElement = sawBladeElement.Element("pointsCount");

        if (countElement != null)
        {
            int pointCount = 0;
            // An unparsable count becomes 0, which leaves points empty.
            if (int.TryParse(countElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out int pointsCountValue))
            {
                pointCount = pointsCountValue;
            }

            // Only points is replaced. actualPoints is built from points in OnStartServer, so an
            // import must happen before the server starts to change the path.
            points = new Vector3[pointCount];

            for (int i = 0; i < points.Length; ++i)
            {
                var xElement = sawBladeElement.Element($"point{i}x");
                var yElement = sawBladeElement.Element($"point{i}y");
                var zElement = sawBladeElement.Element($"point{i}z");

                // Each coordinate falls back to 0 when its text does not parse.
                float x = 0;
                if (float.TryParse(xElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float xValue))
                {
                    x = xValue;
                }
                float y = 0;
                if (float.TryParse(yElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float yValue))
                {
                    y = yValue;
                }
                float z = 0;
                if (float.TryParse(zElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float zValue))
                {
                    z = zValue;
                }

                points[i] = new Vector3(x, y, z);
            }
        }
    }

    [ClientRpc]
    private void RpcCreateAttackSound(Vector3 position, int material)
    {
        // Skips when no event is assigned. Releasing right after start lets FMOD free the instance
        // once it finishes playing.
        if (attackSucceededSoundEvent.IsNull == false)
        {
            var instance = FMODUnity.RuntimeManager.CreateInstance(attackSucceededSoundEvent);
            instance.setParameterByName("Material", material);
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }
    }
}
