using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of the fruit skewer's effects: a combo category's icon and the drop change the skewer
/// gives it.
/// </summary>
public class UI_FruitSkewerEffectInfo : MonoBehaviour
{
    public Image categoryIcon;
    public TextMeshProUGUI effectText;

    public void SetCategoryIcon(string category)
    {
        ItemCategoryEntity entity = ItemDatabase.FindItemCategory(category);

        if (categoryIcon)
            categoryIcon.sprite = entity ? entity.categoryIcon : null;
    }

    public void SetEffectText(string text)
    {
        if (effectText)
            effectText.text = text;
    }
}
