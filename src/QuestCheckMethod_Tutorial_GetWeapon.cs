/*
 * Completes as soon as the WeaponController on the quest controller's object reports holding a
 * weapon, which is polled on every update. If that controller is missing, the objective just keeps
 * waiting, and Disconnect drops the reference.
 */
using UnityEngine;

public class QuestCheckMethod_Tutorial_GetWeapon : QuestCheckMethod
{
    WeaponController weaponController;
    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);
        weaponController = controller.GetComponent<WeaponController>();
    }

    public override void Disconnect()
    {
        weaponController = null;
        base.Disconnect();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (weaponController && weaponController.HasWeapon())
        {
            Archive();
        }
    }
}
