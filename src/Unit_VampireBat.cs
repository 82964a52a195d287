/// <summary>
/// Vampire bat. Iron maidens nearby bind themselves to the closest one and follow its battle and
/// death; the bat itself behaves as a plain unit.
/// </summary>
public class Unit_VampireBat : UnitAvatar
{
}
