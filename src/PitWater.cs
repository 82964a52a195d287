using FMODUnity;
using UnityEngine;

/// <summary>
/// Water (or another pit) placed as an object on the pit layer: what a body falling into it
/// splashes and sounds like, instead of the tile's settings.
/// </summary>
public class PitWater : MonoBehaviour
{
    public GameObject plopFxPrefab;
    public EventReference plopSoundEvent;
}
