/// <summary>
/// Charm calculation phases Pre, Default, then Post, in ascending value.
/// </summary>
public enum ECharmCalculationOrder
{
    Pre = 0,
    Default,
    Post,
}
