/*
 * Pairs an id with display text; CombatManager.FindHardBattleData looks entries up by id.
 */
using System;

[Serializable]
public class HardBattleData
{
    public string id = "MORE_HP";
    public LocalizedString text = new LocalizedString("");
}
