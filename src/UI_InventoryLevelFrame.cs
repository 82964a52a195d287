using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Frame of an inventory cell showing the level the cell adds to the item in it (the inventory's
/// level matrix), e.g. "+1". Close hides it; UpdateFrame shows it again when the cell has a level.
/// </summary>
public class UI_InventoryLevelFrame : MonoBehaviour
{
    /// <summary>
    /// The cell's icon, which knows its inventory and position.
    /// </summary>
    public UI_NewInventoryIcon icon;

    public GameObject frameObject;
    public TextMeshProUGUI levelText;

    public void Close()
    {
        if (frameObject)
            frameObject.SetActive(false);
    }

    public void ResetFrame()
    {
        if (levelText)
            levelText.text = "";
    }

    public void UpdateFrame()
    {
        int level = icon && icon.Inventory ? icon.Inventory.levelMatrix.GetValueOrDefault(new ItemPosition(icon.X, icon.Y)) : 0;

        if (levelText)
            levelText.text = level == 0 ? "" : level.ToString("+0;-0");

        if (frameObject)
            frameObject.SetActive(level != 0);
    }
}
