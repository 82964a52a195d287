/// <summary>
/// Reuses the panther arc warning behaviour unchanged under its own type.
/// </summary>
public class UI_AOEWarning_BigBombArc : UI_AOEWarning_PantherArc
{
}
