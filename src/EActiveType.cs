/// <summary>
/// Kind reported by IActiveCasting.ActiveType, with explicit values 0 to 3.
/// </summary>
public enum EActiveType
{
    Ability = 0,
    Magic = 1,
    Charm = 2,
    Weapon = 3,
}
