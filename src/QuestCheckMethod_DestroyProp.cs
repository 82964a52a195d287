/*
 * Tracks how many props with propID have been broken by polling the run save value propID +
 * "_BROKEN" every update instead of listening to events. OnUpdate compares it with the value seen
 * on the previous update, refreshes the progress text on a change and archives at goal;
 * GetObjectiveString reads the same key.
 */
using UnityEngine;

public class QuestCheckMethod_DestroyProp : QuestCheckMethod
{
    public string propID = "PROPID";
    public int goal = 3;
    /// <summary>
    /// Starts at 0, so a saved count above zero counts as a change on the first update.
    /// </summary>
    private int prevVal = 0;

    public override void Connect(QuestController controller, IQuest quest)
    {
        base.Connect(controller, quest);
    }

    public override void Disconnect()
    {
        base.Disconnect();
    }

    public override string GetObjectiveString()
    {
        int curVal = SaveManager.CurrentRun.GetInt(propID + "_BROKEN");
        Loc.KeywordValue[] keywordValues = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PROP_NAME", Loc._("Prop_" + propID + "_Name")),
            new Loc.KeywordValue("COUNTER", curVal.ToString()),
            new Loc.KeywordValue("GOAL", goal.ToString())
        };
        return Loc.Convert(base.GetObjectiveString(), keywordValues);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        int curVal = SaveManager.CurrentRun.GetInt(propID + "_BROKEN");
        if (prevVal != curVal)
        {
            UpdateObjectiveProgress();

            if (curVal >= goal)
            {
                Archive();
            }
        }
        prevVal = curVal;
    }
}
