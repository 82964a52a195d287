using UnityEngine;

/// <summary>
/// An add-on (such as a strapped dynamite) riding on a unit: when the unit dies, the server fires
/// bulletPrefab at the body, owned by the unit and hostile to whoever the unit was hostile to.
/// </summary>
public class UnitAddon_CreateBulletOnDie : MonoBehaviour
{
    public GameObject bulletPrefab;
    public float damageMultiplier = 2f;
    public int staggeringLevel = 20;
    public float externalForce = 5f;

    private UnitAvatar owner;

    public void Initialize(UnitAvatar owner)
    {
        if (this.owner)
        {
            this.owner.OnDie -= HandleDie;
        }
        this.owner = owner;
        if (owner)
        {
            owner.OnDie += HandleDie;
        }
    }

    private void OnDestroy()
    {
        if (owner)
        {
            owner.OnDie -= HandleDie;
        }
    }

    private void HandleDie(DamageInstance diedFrom)
    {
        if (!owner.isServer || !bulletPrefab)
        {
            return;
        }

        Vector3 position = owner.transform.position;
        Bullet.Pool.Spawn(bulletPrefab, position, false, EDamageFromType.None, "BasicAttack",
            owner.RequestStandardDamage() * damageMultiplier, staggeringLevel, externalForce, owner,
            owner.GetHostileFactionLayers(EDamageFromType.None), 0f, position, position);
        gameObject.SetActive(false);
    }
}
