/*
 * Serializable wrapper around a localization key. ToString looks the key up through Loc._ on every
 * call, and a plain string converts to it implicitly.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalizedString
{
    public string key;

    public LocalizedString()
    {
        key = "";
    }

    public LocalizedString(string key)
    {
        this.key = key;
    }

    public static implicit operator LocalizedString(string key)
    {
        return new LocalizedString(key);
    }

    public override string ToString()
    {
        return Loc._(key);
    }
}
