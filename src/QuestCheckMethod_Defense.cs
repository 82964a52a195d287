/*
 * Counts one chosen kind of defensive success by the avatar and completes the objective once the
 * count reaches goal. Connect subscribes four handlers to the avatar's dodge, guard, parry and
 * counter events, and Disconnect removes the same four, so the two lists must stay paired. Each
 * handler ignores events that don't match type, increments counter, calls Archive when counter
 * reaches goal, and then refreshes the displayed progress.
 */
using UnityEngine;

public class QuestCheckMethod_Defense : QuestCheckMethod
{
    public enum Type // 회피, 방어(퍼팩트 가드 포함), 투사체 퍼리
    {
        Dodge,
        Guard,
        PerfectGuard,
        Parry,
        Block,
    }
    /// <summary>
    /// Selects the single event kind that advances the counter; every handler stays subscribed, but
    /// events of the other kinds are ignored.
    /// </summary>
    public Type type = Type.Guard;
    public int goal = 5;
    private int counter = 0;
    
    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);
        controller.Avatar.OnDodge += HandleDodge;
        controller.Avatar.OnGuardSucceeded += HandleGuard;
        controller.Avatar.OnParry += HandleParry;
        // The avatar's OnCounter event is what drives the Block type.
        controller.Avatar.OnCounter += HandleBlock;
    }
    public override void Disconnect()
    {
        Controller.Avatar.OnDodge -= HandleDodge;
        Controller.Avatar.OnGuardSucceeded -= HandleGuard;
        Controller.Avatar.OnParry -= HandleParry;
        Controller.Avatar.OnCounter -= HandleBlock;
        base.Disconnect();
    }
    public override string GetObjectiveString()
    {
        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("COUNTER", counter.ToString()),
            new Loc.KeywordValue("GOAL", goal.ToString())
        };
        return Loc.Convert(base.GetObjectiveString(), keywordValues);
    }

    private void HandleGuard(DamageInstance damage, bool perfectGuard)
    {
        // && binds tighter than ||, so this reads as (Guard and not perfect) or (PerfectGuard and
        // perfect); a perfect guard never counts toward a plain Guard objective, and a plain guard
        // never counts toward PerfectGuard.
        if (type == Type.Guard && !perfectGuard || type == Type.PerfectGuard && perfectGuard)
        {
            counter++;
            // Uses >= rather than ==, so every matching event at or past the goal calls Archive
            // again; with goal 5 that happens on the 5th, 6th and later events.
            if (counter >= goal)
            {
                Archive();
            }

            UpdateObjectiveProgress();
        }
    }
    private void HandleDodge()
    {
        if (type == Type.Dodge)
        {
            counter++;
            if (counter >= goal)
            {
                Archive();
            }

            UpdateObjectiveProgress();
        }
    }
    private void HandleParry(DamageInstance damage)
    {
        if (type == Type.Parry)
        {
            counter++;
            if (counter >= goal)
            {
                Archive();
            }

            UpdateObjectiveProgress();
        }
    }
    private void HandleBlock(DamageInstance damage)
    {
        if (type == Type.Block)
        {
            counter++;
            if (counter >= goal)
            {
                Archive();
            }

            UpdateObjectiveProgress();
        }
    }
}
