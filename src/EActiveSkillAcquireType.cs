/// <summary>
/// Ways an active skill is acquired; Skill, at 0, is the only member.
/// </summary>
public enum EActiveSkillAcquireType
{
    Skill = 0,
}
