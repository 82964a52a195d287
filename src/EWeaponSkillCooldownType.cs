/// <summary>
/// The cooldown kinds weapon skills were written against. Skill cooldowns are now stored as
/// ActiveSkillEntity.CooldownType, whose only kind runs on time, so the linear (time-driven)
/// cooldown is that kind.
/// </summary>
public static class EWeaponSkillCooldownType
{
    public const ActiveSkillEntity.CooldownType Linear = ActiveSkillEntity.CooldownType.Time;
}
