/// <summary>
/// Tooltip data made on the spot from a title and a body text.
/// </summary>
public class SimpleTooltipObject : ITooltip
{
    public string Name { get; }

    public string Context { get; }

    public SimpleTooltipObject(string name, string context)
    {
        Name = name;
        Context = context;
    }
}
