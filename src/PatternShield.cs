/*
 * Holds a sprite renderer and red, green and blue crash effect prefabs.
 */
using UnityEngine;

public class PatternShield : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public GameObject redPatternShieldCrashFxPrefab;
    public GameObject greenPatternShieldCrashFxPrefab;
    public GameObject bluePatternShieldCrashFxPrefab;

}
