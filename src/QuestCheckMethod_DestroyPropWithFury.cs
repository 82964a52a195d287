/*
 * Counts breakable props that report themselves broken when a Fury sub-action of the weapon hits
 * them. Connect looks up the WeaponController on the quest controller's object and watches
 * sub-actions begin and end. Each Fury sub-action gets an attack handler for as long as it runs,
 * and every hit on a broken BreakableProp adds one to progressCount, which archives the objective
 * at goal.
 */
using UnityEngine;

public class QuestCheckMethod_DestroyPropWithFury : QuestCheckMethod
{
    public string propID = "PROPID";
    public int goal = 3;
    private int progressCount = 0;
    WeaponController weaponController;

    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);

        weaponController = controller.GetComponent<WeaponController>();

        // Without a WeaponController nothing is hooked, and the count stays at zero.
        if (weaponController)
        {
            weaponController.OnBeginSubAction += HandleBeginSubAction;
            weaponController.OnEndSubAction += HandleEndSubAction;
        }
    }
    public override void Disconnect()
    {
        base.Disconnect();

        if (weaponController)
        {
            weaponController.OnBeginSubAction -= HandleBeginSubAction;
            weaponController.OnEndSubAction -= HandleEndSubAction;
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
        return Loc.Convert(base.GetObjectiveString(), keywordValues);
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

    private void HandleBeginSubAction(WeaponSkillSubAction subAction)
    {
        if (subAction is WeaponSkillSubAction_Fury)
        {
            subAction.onAttack += HandleSubActionAttack;
        }
    }
    /// <summary>
    /// Unsubscribes on the end of every sub-action, Fury or not. Removing a handler that was never
    /// added leaves a C# event unchanged.
    /// </summary>
    private void HandleEndSubAction(WeaponSkillSubAction subAction)
    {
        subAction.onAttack -= HandleSubActionAttack;
    }
    private void HandleSubActionAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        // propID is not compared here, so a broken prop of any id counts; propID only feeds the
        // objective text.
        if (victim is BreakableProp prop)
        {
            if (prop.IsBroken)
            {
                Debug.Log("서브 액션으로 부숨");
                AddProgress();
            }
        }
    }
}
