/*
 * Keeps one live GameObject per singletonGUID in a static registry: the first to wake registers
 * itself, later ones with the same key deactivate and destroy themselves, and Find looks objects
 * up by key, returning null when none is registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingletonObject : MonoBehaviour
{
    public string singletonGUID = "New Singleton Object";
    public bool dontDestroyOnLoad;
    static Dictionary<string, GameObject> instances = new Dictionary<string, GameObject>();

    private bool initizlied = false;

    private void Awake() {
        if (instances.ContainsKey(singletonGUID)) {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        else {
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
            instances.Add(singletonGUID, gameObject);
            initizlied = true;
        }
    }

    private void OnDestroy() {
        // Duplicates never registered, so their destruction must not remove the original's entry.
        if (!initizlied) return;
        Debug.Log("Destroyed " + singletonGUID);
        instances.Remove(singletonGUID);
    }

    public static GameObject Find(string key) {
        if (instances.ContainsKey(key)) {
            return instances[key];
        }
        else {
            return null;
        }
    }

    public static bool ContainsKey(string key) {
        return instances.ContainsKey(key);
    }
}
