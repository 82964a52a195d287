using UnityEngine;

/// <summary>
/// Describes a passive perk prefab for the passive panel: its icon and what it does.
/// </summary>
public class PassiveObjectMetadata : MonoBehaviour
{
    public Sprite icon;
    public LocalizedString effectString = new LocalizedString("PassivePerk_0000_Effect");

    public string GetEffectString()
    {
        return KeywordDatabase.Convert(effectString.ToString(), false, true);
    }
}
