/*
 * Shows an Item's entity name in a text field and keeps the Item so that label zones can match it.
 */
using TMPro;
using UnityEngine;

public class UI_ItemLabel : MonoBehaviour
{
  public TextMeshProUGUI text;

  public Item itemRef;

  public void SetItem(Item item)
  {
    itemRef = item;

    if (item)
    {
      ItemEntity entity = ItemDatabase.FindItemById(itemRef.itemEntityID);
      if (entity)
      {
        text.text = entity.Name;
      }
    }
  }
}
