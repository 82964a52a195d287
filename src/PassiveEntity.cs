using UnityEngine;

/// <summary>
/// A passive stat a player raises with passive points: each point applies <see cref="addStats"/>
/// once more, and the perks at 5, 10 and 20 points spawn their prefabs on the player.
/// </summary>
[CreateAssetMenu(fileName = "New Passive", menuName = "Passive")]
public class PassiveEntity : ScriptableObject, ITooltip
{
    public ulong id;
    /// <summary>Usable without being unlocked by the destiny switch "Passive_{id}_Unlocked".</summary>
    public bool isDefault = false;

    [Header("Text")]
    public LocalizedString aName = new LocalizedString("Passive_0000_Name");
    public LocalizedString aDescription = new LocalizedString("Passive_0000_Description");

    [Header("Graphics")]
    public Sprite iconImage;
    public Color mainColor = Color.white;
    public Sprite add1ButtonImage;
    public Sprite add5ButtonImage;
    public Sprite addMinus1ButtonImage;
    public Sprite addMinus5ButtonImage;

    [Header("Effect")]
    /// <summary>Status strings ("STATUS/value") applied once per point.</summary>
    public string[] addStats = new string[0];
    public GameObject lv5PerkPrefab;
    public GameObject lv10PerkPrefab;
    public GameObject lv20PerkPrefab;

    public string Name => aName.ToString();
    public string Context => aDescription.ToString();
}
