/// <summary>
/// Holds a skill asset together with a Miracle accessory; both are fixed at construction.
/// </summary>
public class PassiveSkillInstance
{
    public ActiveSkillEntity Entity { get; }
    public Miracle Accessory { get; }

    public PassiveSkillInstance(ActiveSkillEntity entity, Miracle accessory)
    {
        this.Entity = entity;
        Accessory = accessory;
    }
}
