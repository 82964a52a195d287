/*
 * Deals one round of elliptical area damage on the server and then removes itself. Update adds up
 * time: at hitDelay, Explode runs once, and at lifeTime the object is destroyed over the network.
 * Explode box-casts over the size rectangle, keeps bodies whose centre lies inside the inscribed
 * ellipse, and applies one damage instance each. Clients fade the sprites when the owner is not
 * their local player.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// A wide elliptical blast (server): hitDelay after it spawns, every combat body inside the
/// ellipse of the given size takes the damage once, on behalf of the owner and against the
/// owner's hostile factions; the object goes away after lifeTime. With
/// onTransparentOnMultiplayer, players other than the owner see it faded.
/// </summary>
public class WideAreaExplosion : NetworkBehaviour
{
    [SyncVar] public UnitAvatar owner;
    [SyncVar] public Vector2 size = new Vector2(4f, 2f);
    [SyncVar] public bool onTransparentOnMultiplayer;

    public string damageId = "BasicAttack";
    public EDamageElementalType damageElementalType = EDamageElementalType.Physical;
    public long attackFaction;
    public float damage;
    public int staggeringLevel = 10;
    public float externalForce = 1f;

    public float hitDelay = 0.1f;
    public float lifeTime = 1f;
    [Range(0f, 1f)] public float transparentAlpha = 0.3f;

    public UnitAvatar Networkowner { get => owner; set => owner = value; }
    public Vector2 Networksize { get => size; set => size = value; }
    public bool NetworkonTransparentOnMultiplayer { get => onTransparentOnMultiplayer; set => onTransparentOnMultiplayer = value; }

    /// <summary>
    /// Explode fills this buffer, and only the first count entries returned by the cast are read.
    /// </summary>
    private readonly TopdownRigidbody[] results = new TopdownRigidbody[32];
    private float timer;
    private bool exploded;

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Alpha is multiplied, not replaced, so with transparentAlpha 0.3 a sprite at alpha 1 ends
        // at 0.3 and one at 0.5 ends at 0.15.
        if (onTransparentOnMultiplayer && owner && !owner.isLocalPlayer)
        {
            foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
            {
                var color = spriteRenderer.color;
                color.a *= transparentAlpha;
                spriteRenderer.color = color;
            }
        }
    }

    private void Update()
    {
        if (!isServer)
        {
            return;
        }

        timer += Time.deltaTime;
        // The exploded flag keeps the hit to one, though the timer keeps growing until lifeTime.
        if (!exploded && timer >= hitDelay)
        {
            exploded = true;
            Explode();
        }
        // This is checked after the explosion, so a frame that passes both times still applies the
        // hit before destroying.
        if (timer >= lifeTime)
        {
            NetworkServer.Destroy(gameObject);
        }
    }

    private void Explode()
    {
        Vector3 position = transform.position;
        // The box over the full size is a coarse pass; the ellipse test below trims its corners.
        int count = TopdownSpatialHash.BoxCastNonAlloc(position, size, results);
        for (int i = 0; i < count; i++)
        {
            if (!results[i] || !results[i].TryGetComponent(out CombatBehaviour target))
            {
                continue;
            }

            Vector3 targetPosition = target.transform.position;
            float halfX = size.x * 0.5f, halfY = size.y * 0.5f;
            // Normalised ellipse test. With size (4, 2), the half axes are 2 and 1. An offset of
            // (1.5, 0.5) gives 0.5625 + 0.25 = 0.8125, so it is hit. An offset of (1.5, 0.8) gives
            // 1.2025, so it is skipped. A size with a zero or negative axis skips every target.
            if (halfX <= 0 || halfY <= 0 ||
                Mathf.Pow((targetPosition.x - position.x) / halfX, 2) + Mathf.Pow((targetPosition.y - position.y) / halfY, 2) > 1)
            {
                continue;
            }

            // The damage direction points from the blast centre to the target. The element is set
            // on the instance afterwards, since GetDamage takes no element.
            var instance = DamageInstance.GetDamage(owner, damageId, targetPosition, attackFaction, damage,
                EDamageType.Projectile, EDamageFromType.None, targetPosition - position, staggeringLevel, externalForce);
            instance.elementalType = damageElementalType;
            target.ApplyDamage(instance);
        }
    }
}
