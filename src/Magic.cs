/// <summary>
/// Names the magic cooldown kinds were written against. A magic's cooldown is now stored as
/// ActiveSkillEntity.CooldownType, whose only kind runs on time; BOTH (reloading ammo and the
/// sequence cooldown over time) is that kind.
/// </summary>
public static class Magic
{
    public static class ECooldownType
    {
        public const ActiveSkillEntity.CooldownType BOTH = ActiveSkillEntity.CooldownType.Time;
    }
}
