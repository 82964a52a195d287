/// <summary>
/// Name and description of a weapon's unique effect, shown in its tooltip.
/// </summary>
public class WeaponUniqueEffectInformation
{
    public LocalizedString name;
    public LocalizedString description;
}
