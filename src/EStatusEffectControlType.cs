/// <summary>
/// How a status effect controls its unit. StatusEffectController counts Stun effects and lets CC
/// armor block them; None leaves the unit free.
/// </summary>
public enum EStatusEffectControlType
{
    None = 0,
    Stun
}
