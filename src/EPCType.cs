/// <summary>
/// Whose follower a unit is, as UnitAvatar.SetTransparencyRenderMode numbers it: Captain (0) is
/// another player of the party, Human (1) the local player.
/// </summary>
public enum EPCType
{
    Captain = 0,
    Human = 1
}
