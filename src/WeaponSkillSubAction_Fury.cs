using UnityEngine;

/// <summary>
/// The dagger's fury: a dash attack flurry played by its own animator controller. It starts on
/// connection (the skill attack trigger) and its swings use the dash attack damage bonus; fire id
/// N uses furyAttacks[N].
/// </summary>
public class WeaponSkillSubAction_Fury : WeaponSkillSubAction
{
    [Header("Fury")]
    public NewWeaponFireData[] furyAttacks = new NewWeaponFireData[0];

    protected override void ConnectWeapon()
    {
        isSubActionEnd = false;
        useDashAttackDamageBonus = true;
    }

    protected override void DisconnectWeapon()
    {
        isSubActionEnd = true;
    }

    protected override NewWeaponFireData GetFireData(int id)
    {
        return furyAttacks.SafeRandomAccess(id);
    }

    public override void StartSubActionInput()
    {
        base.StartSubActionInput();
        if (isSubActionEnd) return;

        controller.animator.SetTrigger(AnimHashContainer.Instance.SkillAttackHash);
    }

    public override void EndSubAction()
    {
        base.EndSubAction();
        isSubActionEnd = true;
    }
}
