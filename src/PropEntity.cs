using UnityEngine;

/// <summary>
/// A prop that room presets place by id (Resources/DungeonProp): its prefab and kind. Breakable
/// props are the crates a floor may swap for a reward crate (HP, MP or gold).
/// </summary>
[CreateAssetMenu(fileName = "New Prop", menuName = "Dungeon/Prop")]
public class PropEntity : ScriptableObject
{
    public enum PropType
    {
        Normal,
        Breakable,
        HPBreakable,
        MPBreakable,
        GoldBreakable,
    }

    public string id = "";
    public PropType type = PropType.Normal;
    public GameObject propPrefab;
}
