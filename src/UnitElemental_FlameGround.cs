using Mirror;
using UnityEngine;

/// <summary>
/// A unit's power over flame grounds, kept while the unit has a flame ground source (see
/// UnitAvatar.CreateFlameGround). CreateFlameGround (server) lights a patch of burning ground on
/// every peer; the server's patch burns the owner's enemies for damagePercent of the owner's
/// FireDamage each tick. Nothing is lit while the owner's FlameGroundDisable stat is above zero.
/// </summary>
public class UnitElemental_FlameGround : NetworkBehaviour
{
    [SyncVar] public UnitAvatar owner;

    public SimpleFlame flameGroundPrefab;
    public int damagePercent = 30;
    public float minimumDamage = 1f;

    public UnitAvatar Networkowner { get => owner; set => owner = value; }

    private void LateUpdate()
    {
        if (owner)
        {
            transform.position = owner.transform.position;
        }
    }

    [Server]
    public void CreateFlameGround(Vector3 position, float radius, float duration = 3f)
    {
        if (!owner || owner.GetCustomStat(ECustomStat.FlameGroundDisable) > 0)
        {
            return;
        }
        RpcCreateFlameGround(position, radius, duration);
    }

    [ClientRpc]
    private void RpcCreateFlameGround(Vector3 position, float radius, float duration)
    {
        if (!flameGroundPrefab)
        {
            return;
        }

        var flame = Instantiate(flameGroundPrefab, position, Quaternion.identity);
        flame.radius = radius;
        flame.lifeTime = duration;
        flame.transform.localScale = Vector3.one * Mathf.Max(0.1f, radius * 2f);

        if (isServer && owner)
        {
            float damage = Mathf.Max(minimumDamage, owner.GetCustomStat(ECustomStat.FireDamage) * damagePercent / 100f);
            flame.TurnOnAttack(owner, damage);
        }
    }
}
