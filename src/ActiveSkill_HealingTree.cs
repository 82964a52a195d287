/*
 * Fills the TIME and HEAL placeholders of the base skill text with durationTime and healAmount.
 * Casting runs only the base behaviour.
 */
using UnityEngine;
using Mirror;
using System;

public class ActiveSkill_HealingTree : ActiveSkill
{
    public GameObject healingTreePrefab = null;
    public int healAmount = 50;
    public float durationTime = 8f;

    public override string ToString()
    {
        return Loc.Convert(base.ToString(), new Loc.KeywordValue("TIME", durationTime.ToString()), new Loc.KeywordValue("HEAL", healAmount.ToString()));
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();
    }
}
