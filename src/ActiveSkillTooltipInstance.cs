/// <summary>
/// Wraps an active casting as tooltip data, with empty Name and Context strings.
/// </summary>
public class ActiveSkillTooltipInstance : ITooltip
{
    public IActiveCasting active;

    public string Name => "";

    public string Context => "";

    public ActiveSkillTooltipInstance(IActiveCasting active)
    {
        this.active = active;
    }
}
