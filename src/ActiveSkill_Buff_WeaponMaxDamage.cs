/// <summary>
/// Behaves exactly like the buff skill, adding nothing of its own.
/// </summary>
public class ActiveSkill_Buff_WeaponMaxDamage : ActiveSkill_Buff
{
}
