/// <summary>
/// Another name for the EApplyDamageResult that ApplyDamage returns; Normal is a hit that went
/// through.
/// </summary>
public static class CombatBehaviourHitResult
{
    public const EApplyDamageResult Normal = EApplyDamageResult.Success;
}
