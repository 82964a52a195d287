/*
 * Turret trap that fires bursts of fire bullets along a configurable angle and picks a facing
 * sprite from that angle. Because of ExecuteAlways, Update also runs in the editor, where only the
 * sprite selection happens. Bullets are spawned only in play mode, on the server, and only while
 * isAvailable is true. fireAngle is a SyncVar, and Export writes it out while Import reads it
 * back.
 */
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;
using Mirror;

[ExecuteAlways]
public class Trap_Drago : NetworkBehaviour, IXml, ITrap
{
    [SyncVar]
    public bool isAvailable;

    [Header("Angle")]
    [SyncVar]
    public float fireAngle = 40;

    [Header("Fire")]
    public Timer fireWaitTimer = new Timer(2.0f);
    public Timer fireTimer = new Timer(0.2f);
    public int fireCount = 3;

    public float bulletDamage = 10.0f;

    /// <summary>
    /// isFiring and fireCounter form a two-phase cycle: first wait on fireWaitTimer, then emit one
    /// bullet per fireTimer tick.
    /// </summary>
    private bool isFiring = false;
    private int fireCounter = 0;

    public GameObject bulletPrefab;

    public Sprite[] sprites = new Sprite[5];

    public void SetAvailable(bool active)
    {
        isAvailable = active;
    }

    void OnDrawGizmos()
    {
        Vector2 direction = BratavexUtility.GetVector2FromAngle(fireAngle);
        GizmosExtensions.DrawArrowLine(transform.position, transform.position + (Vector3)direction * 10);
    }

    public XElement Export()
    {
        // Produces a drago element holding a single angle child whose text is the fire angle.
        XElement element = new XElement("drago");

        var angleElement = new XElement("angle", fireAngle);

        element.Add(angleElement);

        return element;
    }

    public void Import(XElement element)
    {
        // Expects the element passed in to be the parent of a drago child, not the drago element
        // itself. A missing drago or angle element leaves fireAngle unchanged.
        var dargoElement = element.Element("drago");
        if (dargoElement == null)
        {
            return;
        }

        var angleElement = dargoElement.Element("angle");
        if (angleElement != null)
        {
            // Invariant culture means the decimal separator must be a period whatever the machine
            // locale is, and non-numeric text makes float.Parse throw.
            fireAngle = float.Parse(angleElement.Value, CultureInfo.InvariantCulture);
        }
    }

    [Header("Available On Battle")]
    [Header("Sprite")]
    public SpriteRenderer spriteRenderer;

    void Update()
    {
        if (sprites.Length > 0)
        {
            // The sprites split the circle into equal sectors, each centred on its own angle. With
            // 5 sprites, unit is 72: an angle of 40 gives floor((40 + 36) / 72) = 1. An angle of
            // 350 gives floor(386 / 72) = 5, which wraps to 0, so sector 0 covers both sides of
            // zero. Mathf.Repeat first maps negative angles into range, for example -10 to 350.
            float unit = 360.0f / sprites.Length;

            int index = Mathf.FloorToInt(((Mathf.Repeat(fireAngle, 360) + (unit * 0.5f)) / unit));
            if (index >= sprites.Length)
            {
                index = 0;
            }

            spriteRenderer.sprite = sprites[index];
        }

        if (Application.isPlaying)
        {
            if (isServer)
            {
                if (isAvailable)
                {
                    if (!isFiring)
                    {
                        if (fireWaitTimer.Update(Time.deltaTime))
                        {
                            isFiring = true;
                        }
                    }
                    else
                    {
                        // After the wait, each fireTimer tick fires one bullet until fireCount is
                        // reached. The following tick resets the counter and returns to waiting,
                        // so with fireCount 3 a burst takes four ticks.
                        if (fireTimer.Update(Time.deltaTime))
                        {
                            if (fireCounter < fireCount)
                            {
                                fireCounter++;

                                float dmg = bulletDamage;
                                if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TRAPDAMAGE", out var hardModeVal))
                                {
                                    // The hard-mode TRAPDAMAGE value is a percentage bonus: 10
                                    // damage with a value of 50 becomes 15.
                                    dmg += dmg * (hardModeVal / 100f);
                                }

                                var dir = BratavexUtility.GetVector3FromAngle(fireAngle);
                                // The spawn position and both path points are offset along the
                                // angle vector, matching the gizmo arrow that reaches ten times
                                // that vector.
                                var bullet = Bullet.Pool.Spawn(bulletPrefab, transform.position + dir, false,
                                    EDamageFromType.Trap, "Trap",
                                    dmg, 0, 0,
                                    null, 0xFFFFFFFFL,
                                    0.25f,
                                    transform.position + dir,
                                    transform.position + dir * 10,
                                    null, null, 0, EDamageElementalType.Fire, true);

                                bullet.canAttackEvenIfOwnerIsNull = true;
                            }
                            else
                            {
                                isFiring = false;
                                fireCounter = 0;
                            }
                        }
                    }
                }
            }
        }
    }
}
