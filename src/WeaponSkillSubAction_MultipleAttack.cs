using UnityEngine;

/// <summary>
/// A weapon skill whose attacks are listed here: fire id N uses fireDatas[N]. Subclasses add the
/// input handling; the action is over once its weapon is disconnected.
/// </summary>
public class WeaponSkillSubAction_MultipleAttack : WeaponSkillSubAction
{
    [Header("Attacks")]
    public NewWeaponFireData[] fireDatas = new NewWeaponFireData[0];

    protected override void ConnectWeapon()
    {
        isSubActionEnd = false;
    }

    protected override void DisconnectWeapon()
    {
        isSubActionEnd = true;
    }

    protected override NewWeaponFireData GetFireData(int id)
    {
        return fireDatas.SafeRandomAccess(id);
    }
}
