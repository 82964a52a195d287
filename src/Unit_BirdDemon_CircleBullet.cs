/*
 * Spins a networked ring of child bullets around this object and damages combat targets the
 * children touch. Awake builds directionCount × branchCount children as locally parented objects
 * and stores each child's unit direction. Update then works in three steps. The server advances
 * the synced angle and destroys the object once the local timer reaches radiusCurveTimerMax.
 * Clients rotate the ring and scale each child's offset by a curve-driven radius. The server tests
 * an overlap circle at every child and applies damage, with attackedList limiting how often one
 * target is hit. Initialize supplies the owner, spin speed and maximum radius, and OnDestroy
 * detaches surviving children so they play out their own shrink.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_BirdDemon_CircleBullet : NetworkBehaviour
{
    public UnitAvatar owner;
    [SyncVar]
    public float circleBulletAngle;
    [SyncVar]
    private float rotationSpeed;
    [SyncVar]
    private float maxRadius;
    public float circleBulletRadius;
    public float radiusCurveTimerMax = 5f;
    public float radiusCurveTimer;
    public AnimationCurve radiusCurve = new AnimationCurve(new Keyframe[2]
    {
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    });
    public int directionCount = 5;
    public int branchCount = 3;
    public float branchAngleOffset = 0.8f;
    /// <summary>
    /// Indexed [direction][branch]; it has the same shape as bulletAngles, so one index pair
    /// addresses a child and its direction.
    /// </summary>
    public Unit_BirdDemon_CircleBullet_Child[][] bulletInstances;
    /// <summary>
    /// Unit vectors (cos, sin) of each child's angle in degrees-derived radians; multiplied by the
    /// current radius they give the child's local position.
    /// </summary>
    public Vector2[][] bulletAngles;
    public GameObject bulletPrefab;
    public float bulletRadius = 1f;
    public List<Attacked> attackedList = new List<Attacked>();
    /// <summary>
    /// Static buffer shared by every instance; any overlaps beyond 12 colliders in one query are
    /// not reported.
    /// </summary>
    private static Collider2D[] colliders = new Collider2D[12];

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, bulletRadius);
    }

    private void Awake()
    {
        // Example: 5 directions give a 72° step, and an offset of 0.8 spreads each group over
        // 57.6°, so three branches sit at -28.8°, 0° and +28.8° around each direction.
        float angleStep = 360f / (float) directionCount;
        float branchSpread = angleStep * branchAngleOffset;
        bulletInstances = new Unit_BirdDemon_CircleBullet_Child[directionCount][];
        bulletAngles = new Vector2[directionCount][];
        for (int directionIndex = 0; directionIndex < directionCount; ++directionIndex)
        {
            bulletInstances[directionIndex] = new Unit_BirdDemon_CircleBullet_Child[branchCount];
            bulletAngles[directionIndex] = new Vector2[branchCount];
            for (int branchIndex = 0; branchIndex < branchCount; ++branchIndex)
            {
                // branchIndex / (branchCount - 1) runs from 0 to 1, which spaces the branches
                // evenly from -spread/2 to +spread/2 around the direction's angle.
                float angle = angleStep * (float) directionIndex + Mathf.Lerp(-branchSpread * 0.5f, branchSpread * 0.5f, (float) branchIndex / (float) (branchCount - 1));
                Unit_BirdDemon_CircleBullet_Child bullet = Object.Instantiate<GameObject>(bulletPrefab, transform.position, Quaternion.identity, transform).GetComponent<Unit_BirdDemon_CircleBullet_Child>();
                // Disabled so the child's shrink-and-destroy Update does not run while it is part
                // of the ring; OnDestroy re-enables it.
                bullet.enabled = false;
                // 0.017453292 is π/180, converting degrees to radians.
                bulletAngles[directionIndex][branchIndex] = new Vector2(Mathf.Cos(angle * 0.017453292f), Mathf.Sin(angle * 0.017453292f));
                bullet.transform.localPosition = new Vector3(bulletAngles[directionIndex][branchIndex].x * circleBulletRadius, bulletAngles[directionIndex][branchIndex].y * circleBulletRadius);
                bulletInstances[directionIndex][branchIndex] = bullet;
            }
        }
    }

    private void OnDestroy()
    {
        for (int directionIndex = 0; directionIndex < bulletInstances.Length; ++directionIndex)
        {
            for (int branchIndex = 0; branchIndex < bulletInstances[directionIndex].Length; ++branchIndex)
            {
                // A destroyed child converts to false, so already-removed slots are skipped.
                if ((bool) bulletInstances[directionIndex][branchIndex])
                {
                    // Unparenting keeps the child alive after this object is destroyed, and
                    // enabling it starts its shrink-out.
                    bulletInstances[directionIndex][branchIndex].transform.SetParent((Transform) null);
                    bulletInstances[directionIndex][branchIndex].enabled = true;
                }
            }
        }
    }

    private void Update()
    {
        // Each peer advances its own timer; the timer is not synced.
        radiusCurveTimer += Time.deltaTime;
        if (isServer)
        {
            circleBulletAngle = circleBulletAngle + rotationSpeed * Time.deltaTime;
            if (radiusCurveTimer >= radiusCurveTimerMax)
            {
                // Returning skips the client and hit logic for an object that is being destroyed.
                NetworkServer.Destroy(gameObject);
                return;
            }
        }
        if (isClient)
        {
            // The synced angle becomes the Z rotation, and the children's local offsets rotate
            // with it.
            transform.eulerAngles = new Vector3(0.0f, 0.0f, circleBulletAngle);
            // With the default curve keyed from (0,0) to (1,1), a timer of 0.5 gives half of
            // maxRadius.
            circleBulletRadius = radiusCurve.Evaluate(radiusCurveTimer) * maxRadius;
            for (int directionIndex = 0; directionIndex < bulletInstances.Length; ++directionIndex)
            {
                for (int branchIndex = 0; branchIndex < bulletInstances[directionIndex].Length; ++branchIndex)
                {
                    if ((bool) bulletInstances[directionIndex][branchIndex])
                        bulletInstances[directionIndex][branchIndex].transform.localPosition = new Vector3(bulletAngles[directionIndex][branchIndex].x * circleBulletRadius, bulletAngles[directionIndex][branchIndex].y * circleBulletRadius);
                }
            }
        }
        if (isServer)
        {
            for (int directionIndex = 0; directionIndex < bulletInstances.Length; ++directionIndex)
            {
                for (int branchIndex = 0; branchIndex < bulletInstances[directionIndex].Length; ++branchIndex)
                {
                    if ((bool) bulletInstances[directionIndex][branchIndex])
                    {
                        // The test uses the child's world position, so the ring's rotation and
                        // radius determine where hits land.
                        int hitCount = Physics2D.OverlapCircleNonAlloc(bulletInstances[directionIndex][branchIndex].transform.position, bulletRadius, colliders, CombatManager.Topdown1FLayerMask);
                        if (hitCount > 0)
                        {
                            for (int hitIndex = 0; hitIndex < hitCount; ++hitIndex)
                            {
                                Hitbox hitbox;
                                if (colliders[hitIndex].TryGetComponent<Hitbox>(out hitbox))
                                {
                                    CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour(0);
                                    if ((bool) combatBehaviour)
                                    {
                                        // Set when the target already has an entry in
                                        // attackedList, meaning it was hit recently by any child
                                        // of this ring.
                                        bool flag = false;
                                        foreach (Attacked attacked in attackedList)
                                        {
                                            if ((Object) attacked.combatBehaviour == (Object) combatBehaviour)
                                            {
                                                flag = true;
                                                break;
                                            }
                                        }
                                        if (!flag)
                                        {
                                            // Deals half of the owner's standard damage as
                                            // projectile damage, with no push direction.
                                            DamageInstance damage = DamageInstance.GetDamage(owner, "BasicAttack", bulletInstances[directionIndex][branchIndex].transform.position, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), owner.RequestStandardDamage() * 0.5f, EDamageType.Projectile, EDamageFromType.DirectAttack, Vector2.zero, 1, 0.0f);
                                            combatBehaviour.ApplyDamage(damage);
                                            // Recording the target keeps every other child from
                                            // hitting it again until the entry expires.
                                            attackedList.Add(new Attacked()
                                            {
                                                timer = 0.0f,
                                                combatBehaviour = combatBehaviour
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The loop runs backwards so RemoveAt does not shift entries that are still unvisited.
            // An entry expires once its timer passes 0.75 s, so a target staying in the ring is
            // hit about once per 0.75 s.
            for (int index = attackedList.Count - 1; index >= 0; --index)
            {
                attackedList[index].timer += Time.deltaTime;
                if (attackedList[index].timer > 0.75f)
                    attackedList.RemoveAt(index);
            }
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Activates every child instance on the client, including slots that Update otherwise
        // guards with a null check.
        for (int directionIndex = 0; directionIndex < bulletInstances.Length; ++directionIndex)
        {
            for (int branchIndex = 0; branchIndex < bulletInstances[directionIndex].Length; ++branchIndex)
                bulletInstances[directionIndex][branchIndex].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// rotationSpeed and maxRadius are SyncVars and reach clients through Mirror. Owner is not
    /// synced and is read only in the server-side damage code.
    /// </summary>
    public void Initialize(UnitAvatar owner, float rotationSpeed, float maxRadius)
    {
        this.owner = owner;
        this.rotationSpeed = rotationSpeed;
        this.maxRadius = maxRadius;
    }

    /// <summary>
    /// A cooldown entry that pairs a hit target with the time since it was hit.
    /// </summary>
    public class Attacked
    {
        public float timer;
        public CombatBehaviour combatBehaviour;
    }
}
