/// <summary>
/// Custom stat identifiers whose implicit values count up from FinalMP at 0; the blank lines add no
/// gaps, so AP is 4 and MPRegen 5, and every value is contiguous. Inserting or reordering a member
/// shifts all later values, which changes the meaning of any such value already stored or used as
/// an index.
/// </summary>
public enum ECustomStat
{
    FinalMP = 0,
    AttackSpeed,
    SpecialAttackSpeed,
    Luck,
    AP,



    MPRegen,
    HPRegen,
    HPSteal,
    MPSteal,

    PhysicalDamage,
    FireDamage,
    IceDamage,
    LightningDamage,

    DamageReduction,
    FallingDamageReduction,
    TrapDamageReduction,
    Evasion,

    AllDamageBonus,
    WeaponDamageBonus,
    MagicDamageBonus,
    DashAttackDamageBonus,
    BasicAttackDamageBonus,
    SpecialAttackDamageBonus,

    CooldownRecoverySpeed,
    WeaponRange,
    SweepCostReduction,
    DashInvincibleTimeBonus,



    Negotiation,
    TrueDamage,
    DashRecovery,
    MoneyDrop,
    EXPDrop,
    Critical,
    CriticalDamageBonus,
    MagicCritical,
    MagicCriticalDamageBonus,



    FinalAP,
    FinalWeaponDamage,
    DashSpeedBonusPercent,
    SpecialAttackRange,
    DashCount,
    MovingCastSpeed,

    GuardAngleBonus,
    GuardResist,
    DarkCloudScale,
    MinDarkCloud,
    FlameGroundDisable,
    ADVANCED_NEGOTIATION,
    SUPERPLANET,
    HpPotionBonus,
    MpPotionBonus,
    GiveUpRewardDice,
    EXECUTION,
    DebuffDuration,
    BuffDuration,
    Thorns,
    MPResonance,
    TABLET,
    DebuffImmunity,
    FreezeDamage,
    ElectricDamage,
    ElectricStack,

    FollowerAttackSpeed,
}
