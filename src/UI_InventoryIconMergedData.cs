using UnityEngine;

/// <summary>
/// The parts of one inventory cell of the character panel, made together from one prefab: the
/// item icon, its frames (stone tablet effects, charm criteria, cell level), its canvas, red dot,
/// combo category frame and combo effect animation.
/// </summary>
public class UI_InventoryIconMergedData : MonoBehaviour
{
    public UI_NewInventoryIcon icon;
    public UI_StoneTabletAppliedFrame stoneTabletFrame;
    public UI_CharmCriteriaFrame charmCriteriaFrame;
    public UI_InventoryLevelFrame inventoryLevelFrame;
    public Canvas itemIconCanvas;
    public GameObject itemReddot;
    public GameObject categoryFrame;
    public SimpleAnimator2D_UI comboEffectAnimator;
}
