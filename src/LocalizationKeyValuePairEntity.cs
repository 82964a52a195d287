using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A table of named localized texts (e.g. the system messages looked up by SwitchDatabase).
/// </summary>
[CreateAssetMenu(fileName = "New Localization Key Value Pair", menuName = "Localization/Key Value Pairs")]
public class LocalizationKeyValuePairEntity : ScriptableObject
{
    [Serializable]
    public class Pair
    {
        public string key = "";
        public LocalizedString value = new LocalizedString("");
    }

    public List<Pair> pairs = new List<Pair>();
}
