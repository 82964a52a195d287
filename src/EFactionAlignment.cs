/// <summary>
/// Faction alignment scale from Good at 0 to Evil at 2.
/// </summary>
public enum EFactionAlignment
{
    Good = 0,
    Neutral,
    Evil,
}
