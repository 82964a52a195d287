/// <summary>
/// The attacking layer handed to Hitbox.GetCombatBehaviour. Server hit registration (-1) accepts
/// a hitbox at any height layer.
/// </summary>
public static class EHitregType
{
    public const int Server = -1;
}
