using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A patch of flame left on the ground. Every peer makes its own; only the server's copy is
/// turned on to attack: every tickInterval it burns the owner's enemies standing within radius.
/// It burns out by itself after lifeTime, or at once through End.
/// </summary>
public class SimpleFlame : MonoBehaviour
{
    public float radius = 0.5f;
    public float lifeTime = 3f;
    public float tickInterval = 0.5f;
    public string damageId = "SimpleFlame";

    private UnitAvatar owner;
    private float damage;
    private bool attacking;
    private float lifeTimer;
    private float tickTimer;

    private readonly HashSet<CombatBehaviour> hitThisTick = new HashSet<CombatBehaviour>();

    public void TurnOnAttack(UnitAvatar owner, float damage)
    {
        this.owner = owner;
        this.damage = damage;
        attacking = true;
        tickTimer = 0f;
    }

    public void End()
    {
        attacking = false;
        Destroy(gameObject);
    }

    private void Update()
    {
        lifeTimer += Time.deltaTime;
        if (lifeTimer >= lifeTime)
        {
            End();
            return;
        }

        if (!attacking || !owner)
        {
            return;
        }

        tickTimer -= Time.deltaTime;
        if (tickTimer > 0f)
        {
            return;
        }
        tickTimer = tickInterval;

        hitThisTick.Clear();
        foreach (var hit in Physics2D.CircleCastAll(transform.position, radius, Vector2.zero, 0f))
        {
            var target = hit.collider ? hit.collider.GetComponentInParent<CombatBehaviour>() : null;
            if (!target || target == owner || !hitThisTick.Add(target))
            {
                continue;
            }

            var instance = DamageInstance.GetDamage(owner, damageId, target.transform.position,
                owner.GetHostileFactionLayers(EDamageFromType.None), damage, EDamageType.ElementalEffectDamage,
                EDamageFromType.None, Vector2.zero, 0, 0f);
            instance.elementalType = EDamageElementalType.Fire;
            target.ApplyDamage(instance);
        }
    }
}
