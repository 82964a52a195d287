/// <summary>
/// A reward box prop that adds no behavior of its own beyond AreaProp.
/// </summary>
public class JailRewardBox : AreaProp
{
}
