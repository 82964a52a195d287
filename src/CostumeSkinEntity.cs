using UnityEngine;

/// <summary>
/// A colour variant of a costume (<see cref="relatedCostumeID"/>); a Purchase skin is bought with
/// sapphires (saved as "SkinPurchased_{skinID}").
/// </summary>
[CreateAssetMenu(fileName = "New CostumeSkin", menuName = "Costume/Skin")]
public class CostumeSkinEntity : ScriptableObject
{
    public enum ECostumeUnlockType
    {
        Default = 0,
        Purchase,
    }

    public string skinID = "";
    public string relatedCostumeID = "";
    public ECostumeUnlockType unlockType = ECostumeUnlockType.Default;
    public int purchasePrice = 0;

    public LocalizedString aName = new LocalizedString("CostumeSkin_0000_Name");
    public Sprite icon;
}
