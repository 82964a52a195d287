using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A discarded item (the inventory's temporary storage) lying beside the inventory. It is dragged
/// with the mouse, or picked with a click or submit, and put back into a cell of the inventory;
/// it can be turned (Rotation, quarter turns) before it is placed.
/// </summary>
public class UI_DraggableTempItemIcon : UIBase, IBeginDragHandler, IDragHandler, IEndDragHandler,
    IPointerClickHandler, ISubmitHandler
{
    public Image iconImage;

    public GridInventory Inventory { get; private set; }
    public int InstanceID { get; private set; }
    public int EntityID { get; private set; }
    public sbyte Quantity { get; private set; }

    /// <summary>
    /// Quarter turns clockwise, 0 to 3.
    /// </summary>
    public int Rotation { get; private set; }

    public void Initialize(GridInventory inventory, ItemMetadata metadata)
    {
        Inventory = inventory;
        InstanceID = metadata.instanceID;
        EntityID = metadata.entityID;
        Quantity = (sbyte)metadata.quantity;
        Rotation = 0;

        ItemEntity entity = ItemDatabase.FindItemById(EntityID);
        if (iconImage)
            iconImage.sprite = entity ? entity.Icon : null;

        ApplyRotation();
    }

    public void Rotate()
    {
        Rotation = (Rotation + 1) % 4;
        ApplyRotation();
    }

    private void ApplyRotation()
    {
        if (iconImage)
            iconImage.rectTransform.localEulerAngles = new Vector3(0f, 0f, -90f * Rotation);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickDraggable(this);
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position += (Vector3)eventData.delta;
    }

    /// <summary>
    /// The cell it was dropped on has taken it by now; otherwise it stays where it was let go.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        UI_NewItemPicker picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (picker.CurrentDraggable == this)
            picker.PickDraggable(null);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PickWithController();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        PickWithController();
    }

    /// <summary>
    /// Picks this item up for click-to-place play, or puts it down again when it is held.
    /// </summary>
    private void PickWithController()
    {
        UI_NewItemPicker_Controller picker = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        picker.PickDraggable(picker.CurrentDraggable == this ? null : this);
    }
}
