/*
 * Editor-created asset holding one lore category's key, localized name and display settings;
 * GetCategoryName turns the name into text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Lore Category", menuName = "Lore/Lore Category")]
public class LoreCategoryEntity : ScriptableObject
{
    public string key = "";
    public LocalizedString categoryName = new LocalizedString("");
    public bool showAlways;
    public int order;
    public ELoreCategoryImageType imageType;

    public string GetCategoryName() => categoryName.ToString();
}
