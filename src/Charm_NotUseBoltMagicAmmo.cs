/// <summary>
/// Declares a charm that adds nothing beyond its Charm_Basic base.
/// </summary>
public class Charm_NotUseBoltMagicAmmo : Charm_Basic
{
}
