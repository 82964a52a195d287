/*
 * Stores collected keys by id in a dictionary for lookups and in a list that keeps insertion
 * order. It raises events when keys are added or used, and AddKey and UseKey update both
 * collections together.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyStorage : MonoBehaviour
{
    public event System.Action<Key> OnAddKey;
    public event System.Action<Key> OnUseKey;

    [System.Serializable]
    public class Key
    {
        public string id = "";
        public Sprite keySprite = null;
        public LocalizedString keyName = new LocalizedString();

        public Key()
        {
            id = "";
            keySprite = null;
            keyName = new LocalizedString();
        }

        public Key(string id, Sprite keySprite, LocalizedString keyName)
        {
            this.id = id;
            this.keySprite = keySprite;
            this.keyName = keyName;
        }
    }

    public Dictionary<string, Key> keys = new Dictionary<string, Key>();
    public List<Key> sortedKeys = new List<Key>();

    public bool AddKey(string key, string keySprite, LocalizedString keyName)
    {
        // A duplicate id is refused without raising an event. The sprite comes from KeyDatabase,
        // looked up by the given string.
        if (keys.ContainsKey(key))
            return false;

        var keyPair = KeyDatabase.GetKeyPair(keySprite);
        Key newKey = new Key(key, keyPair.value, keyName);

        keys.Add(key, newKey);
        sortedKeys.Add(newKey);

        OnAddKey?.Invoke(newKey);
        return true;
    }

    public Key UseKey(string key)
    {
        // An unknown id returns null without raising an event. A known key is removed from both
        // collections and then returned.
        if (!keys.ContainsKey(key))
            return null;

        var resultKey = keys[key];

        keys.Remove(key);
        sortedKeys.Remove(resultKey);

        OnUseKey?.Invoke(resultKey);

        return resultKey;
    }

    public bool HasKey(string key)
    {
        return keys.ContainsKey(key);
    }
}
