/*
 * Shows one of two objects based on an AND of destiny switches. On each timer tick in Update, the
 * expression in targetDestinySwitch is split on "&&", and each term may be negated with a leading
 * "!". Each term is looked up through SwitchManager.GetDestinySwitch. The result turns truePropObj
 * on and falsePropObj off, or the reverse.
 */
using System;
using UnityEngine;

public class SwitchObjectByDestiny :  AreaProp
{
    public string targetDestinySwitch = "Switch";
    private Timer updateTimer = new Timer(0.5f);
    public GameObject truePropObj;
    public GameObject falsePropObj;

    protected override void Start()
    {
        base.Start();
        updateTimer.SetTimer(9999f);
    }

    /// <summary>
    /// Returns false for null, empty or whitespace input, and stops at the first false term. For
    /// example, "A &amp;&amp; !B" is true only when A is set and B is not. Pieces left empty by
    /// repeated separators, as in "A&amp;&amp;&amp;&amp;B", are dropped by RemoveEmptyEntries.
    /// </summary>
    private bool EvaluateSwitchExpression(string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
            return false;

        // 根据 "&&" 切分多个开关条件
        string[] switches = expression.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var switchExpr in switches)
        {
            string currentSwitch = switchExpr.Trim();
            bool isNegated = false;
            if (currentSwitch.StartsWith("!"))
            {
                isNegated = true;
                currentSwitch = currentSwitch.Substring(1).Trim();
            }
            bool switchValue = SwitchManager.GetDestinySwitch(currentSwitch,false);
            if (isNegated)
                switchValue = !switchValue;

            if (!switchValue)
                return false;
        }
        return true;
    }

    void Update()
    {
        if (updateTimer.Update(Time.deltaTime))
        {
            
            bool combinedCondition = EvaluateSwitchExpression(targetDestinySwitch);
            if (truePropObj)
                truePropObj.SetActive(combinedCondition);
            if (falsePropObj)
                falsePropObj.SetActive(!combinedCondition);
        }
    }
}
