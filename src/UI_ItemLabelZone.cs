/*
 * Spawns one label per added Item under this transform and destroys every label whose itemRef
 * matches on removal; iterating backward lets RemoveAt run inside the loop without skipping
 * entries.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemLabelZone : UIBase
{
  public UI_ItemLabel itemLabelPrefab;

  public List<UI_ItemLabel> itemLabels = new List<UI_ItemLabel>();

  public void AddItemLabel(Item item)
  {
    UI_ItemLabel label = Instantiate(itemLabelPrefab, transform);
    label.SetItem(item);
    itemLabels.Add(label);
  }

  public void RemoveItemLabel(Item item)
  {
    for (int i = itemLabels.Count - 1; i >= 0; i--)
    {
      if (itemLabels[i] && itemLabels[i].itemRef == item)
      {
        Destroy(itemLabels[i].gameObject);

        itemLabels.RemoveAt(i);
      }
    }
  }
}
