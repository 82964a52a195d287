/// <summary>
/// Effect polarity: None at 0, then neutral, positive and negative.
/// </summary>
public enum EEffectType
{
    None = 0,
    Neutral,
    Positive,
    Negative,
}
