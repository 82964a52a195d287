/*
 * Holds one shared, read-only set of integer ids for Animator parameters, so weapon and item code
 * can pass ids instead of parameter names to the Animator's setters.
 */
using UnityEngine;

/// <summary>
/// Hashes of the Animator parameters used by the weapon and item controllers, computed once.
/// </summary>
public class AnimHashContainer
{
    /// <summary>
    /// Built when the type is first used, and every hash field is filled during that construction;
    /// because the constructor is private, this is the only instance.
    /// </summary>
    public static readonly AnimHashContainer instance = new AnimHashContainer();

    public static AnimHashContainer Instance => instance;

    /// <summary>
    /// StringToHash gives the same int for the same string, so each field matches the Animator
    /// parameter spelled exactly as here; a renamed or misspelled parameter yields a different id.
    /// </summary>
    public readonly int AttackHash = Animator.StringToHash("Attack");
    public readonly int AttackMoveSetHash = Animator.StringToHash("AttackMoveSet");
    public readonly int ChargeFireHash = Animator.StringToHash("ChargeFire");
    public readonly int DashAttackHash = Animator.StringToHash("DashAttack");
    public readonly int FuryNumHash = Animator.StringToHash("FuryNum");
    public readonly int GuardHash = Animator.StringToHash("Guard");
    public readonly int IsAttackingHash = Animator.StringToHash("IsAttacking");
    public readonly int IsBlockingHash = Animator.StringToHash("IsBlocking");
    public readonly int IsChargingHash = Animator.StringToHash("IsCharging");
    public readonly int ParryHash = Animator.StringToHash("Parry");
    public readonly int ParryNumHash = Animator.StringToHash("ParryNum");
    public readonly int RecoilHash = Animator.StringToHash("Recoil");
    public readonly int SkillAttackHash = Animator.StringToHash("SkillAttack");
    public readonly int StuckHash = Animator.StringToHash("Stuck");
    public readonly int SweepHash = Animator.StringToHash("Sweep");
    public readonly int SweepNumHash = Animator.StringToHash("SweepNum");
    public readonly int ThrowHash = Animator.StringToHash("Throw");
    public readonly int UseScrollHash = Animator.StringToHash("UseScroll");
    public readonly int WeaponMagic_ChannelingFailedHash = Animator.StringToHash("WeaponMagic_ChannelingFailed");
    public readonly int WeaponMagic_ChannelingHash = Animator.StringToHash("WeaponMagic_Channeling");
    public readonly int WeaponMagic_IsUsingHash = Animator.StringToHash("WeaponMagic_IsUsing");
    /// <summary>
    /// These two fields lack the Hash suffix the others carry, but they hold hashes in the same
    /// way.
    /// </summary>
    public readonly int Weapon_Axe_RageMode = Animator.StringToHash("Weapon_Axe_RageMode");
    public readonly int Weapon_Axe_WhirlWind = Animator.StringToHash("Weapon_Axe_WhirlWind");

    private AnimHashContainer()
    {
    }
}
