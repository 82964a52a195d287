using UnityEngine;

/// <summary>
/// A named character of the world (an NPC or a boss): its unit prefab, display name, faction,
/// temperament, role graph and what it starts with. Its asset name is the social ID.
/// </summary>
[CreateAssetMenu(fileName = "New Social ID", menuName = "Bratavex/SocialID")]
public class SocialIDEntity : ScriptableObject
{
    [Header("Avatar")]
    public GameObject avatarPrefab;
    public LocalizedString aName = new LocalizedString("");

    [Header("Faction")]
    public Faction startingFaction;
    public EFactionAlignment alignment;
    public EPersonality personality;

    [Header("Role")]
    public RoleGraph npcRole;
    public bool overridePeacrfulAIType;
    public EPeacefulAITYpe peacefulAIType;

    [Header("Merchant")]
    public EProceduralMerchantType proceduralMerchantType;
    public int startingMoney;
    public ItemMetadata[] startingItems = new ItemMetadata[0];
}
