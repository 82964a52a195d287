using UnityEngine;

/// <summary>
/// Drains decayHp hit points per minute from the unit (server only) as system damage, so it dies
/// on its own after a while; a unit with 100 max HP and decayHp 500 lasts 12 seconds.
/// </summary>
public class UnitAddon_TimedHPDecay : MonoBehaviour
{
    public float decayHp = 100f;
    public Timer tickTimer = new Timer(0.2f);

    private UnitAvatar avatar;

    private void Awake()
    {
        avatar = GetComponent<UnitAvatar>();
    }

    private void Update()
    {
        if (!avatar || !avatar.isServer || avatar.IsDead)
        {
            return;
        }

        if (tickTimer.Update(Time.deltaTime))
        {
            var damage = DamageInstance.GetDamage(null, "TimedHPDecay", transform.position, uint.MaxValue,
                decayHp * tickTimer.time / 60f, EDamageType.ElementalEffectDamage, EDamageFromType.None, Vector2.zero, 0, 0f);
            damage.isSystemDamage = true;
            damage.showDamage = false;
            avatar.ApplyDamage(damage);
        }
    }
}
