/*
 * Counts props with the given propID that break while the player holds a weapon of weaponType,
 * with separate switches for basic, dash and special attacks. Connect hooks the three attack
 * events of the WeaponControllerSimple on the quest controller's object, and Disconnect unhooks
 * them. Each handler returns early when its switch is off or the current weapon is missing or of
 * another type. Otherwise it counts the hit if the victim is a BreakableProp whose id equals
 * propID and which reports itself broken. AddProgress increments progressCount, refreshes the text
 * and archives at goal.
 */
using UnityEngine;

public class QuestCheckMethod_DestroyPropWithWeapon : QuestCheckMethod
{
    public string propID = "PROPID";
    public EWeaponType weaponType;
    public bool basicAttack = true;
    public bool dashAttack = true;
    /// <summary>
    /// Gates HandleSpecialAttack, which is driven by OnSpecialAttack.
    /// </summary>
    public bool subAction = true;
    public int goal = 3;
    private int progressCount = 0;
    WeaponControllerSimple weaponController;

    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);

        weaponController = controller.GetComponent<WeaponControllerSimple>();
        
        // If the object has no WeaponControllerSimple, nothing is subscribed and the objective
        // can't progress.
        if (weaponController)
        {
            weaponController.OnBasicAttack += HandleBasicAttack;
            weaponController.OnDashAttack += HandleDashAttack;
            weaponController.OnSpecialAttack += HandleSpecialAttack;
        }
    }
    public override void Disconnect()
    {
        base.Disconnect();

        if (weaponController)
        {
            weaponController.OnBasicAttack -= HandleBasicAttack;
            weaponController.OnDashAttack -= HandleDashAttack;
            weaponController.OnSpecialAttack -= HandleSpecialAttack;
        }

        weaponController = null;
    }
    public override string GetObjectiveString()
    {
        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PROP_NAME", Loc._("Prop_" + propID + "_Name")),
            new Loc.KeywordValue("COUNTER", progressCount.ToString()),
            new Loc.KeywordValue("GOAL", goal.ToString())
        };
        // Localised keyword substitution runs first, and the result then goes through
        // KeywordDatabase.Convert as a second pass.
        return KeywordDatabase.Convert(Loc.Convert(base.GetObjectiveString(), keywordValues));
    }

    private void AddProgress()
    {
        progressCount++;
        UpdateObjectiveProgress();
        if (progressCount >= goal)
        {
            Archive();
        }
    }

    private void HandleBasicAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (!basicAttack) return;
        // The weapon is checked when the event fires. A null weapon or a different weaponType
        // discards the hit, whatever the attack flags say.
        if (!weaponController || !weaponController.currentWeapon || weaponController.currentWeapon.weaponType != weaponType)
        {
            return;
        }

        // string.CompareTo returning 0 means the ids compare equal under the current culture;
        // breakables with any other id never count.
        if (victim is BreakableProp prop)
        {
            // Like the dash and special handlers, this one compares prop.id with propID.
            if (prop.IsBroken && prop.id.CompareTo(propID) == 0)
            {
                Debug.Log("일반공격으로 부숨");
                AddProgress();
            }
        }
    }
    private void HandleDashAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (!dashAttack) return;
        if (!weaponController || !weaponController.currentWeapon || weaponController.currentWeapon.weaponType != weaponType)
        {
            return;
        }

        if (victim is BreakableProp prop)
        {
            if (prop.IsBroken && prop.id.CompareTo(propID) == 0)
            {
                Debug.Log("대시공격으로 부숨");
                AddProgress();
            }
        }
    }
    private void HandleSpecialAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (!subAction) return;
        if (!weaponController || !weaponController.currentWeapon || weaponController.currentWeapon.weaponType != weaponType)
        {
            return;
        }

        if (victim is BreakableProp prop)
        {
            if (prop.IsBroken && prop.id.CompareTo(propID) == 0)
            {
                Debug.Log("특수 공격으로 부숨");
                AddProgress();
            }
        }
    }
}
