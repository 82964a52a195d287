/// <summary>
/// Another name for the EApplyDamageResult that ApplyDamage returns; Failed is the absolute
/// failure (dead, invulnerable or falling target).
/// </summary>
public static class EHitResult
{
    public const EApplyDamageResult Failed = EApplyDamageResult.Fail_Absolute;
}
