using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The key sprites (Resources folder "Key"), looked up by sprite name.
/// </summary>
public static class KeyDatabase
{
    public struct KeyPair
    {
        public string key;
        public Sprite value;
    }

    private static Dictionary<string, Sprite> keySprites = null;

    public static void Initialize()
    {
        keySprites = new Dictionary<string, Sprite>();
        foreach (var sprite in Resources.LoadAll<Sprite>("Key"))
        {
            keySprites[sprite.name] = sprite;
        }
    }

    /// <summary>
    /// The sprite named key; the value is null when there is none.
    /// </summary>
    public static KeyPair GetKeyPair(string key)
    {
        if (keySprites == null) Initialize();
        keySprites.TryGetValue(key ?? "", out var sprite);
        return new KeyPair { key = key, value = sprite };
    }
}
