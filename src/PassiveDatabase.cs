using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static catalogue of the passives (Resources folder "Passive"), in id order.
/// </summary>
public static class PassiveDatabase
{
    private static List<PassiveEntity> passives = null;

    private static void Initialize()
    {
        passives = new List<PassiveEntity>(Resources.LoadAll<PassiveEntity>("Passive"));
        passives.Sort((a, b) => a.id.CompareTo(b.id));
    }

    public static List<PassiveEntity> GetAll()
    {
        if (passives == null) Initialize();
        return new List<PassiveEntity>(passives);
    }
}
