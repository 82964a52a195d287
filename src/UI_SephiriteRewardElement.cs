using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One reward offered by a sephirite in the reward panel. Dragging it holds it in the mouse
/// picker, clicking it holds it in the controller picker; the inventory it is dropped on takes it
/// through the reward panel.
/// </summary>
public class UI_SephiriteRewardElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Image iconImage;
    public TextMeshProUGUI nameText;

    [System.NonSerialized]
    public SephiriteRewardMetadata reward;

    /// <summary>
    /// The sephirite offering the reward.
    /// </summary>
    public Sephirite Sephirite { get; private set; }

    public void Initialize(Sephirite sephirite, SephiriteRewardMetadata reward)
    {
        Sephirite = sephirite;
        this.reward = reward;

        ItemEntity entity = ItemDatabase.FindItemById(reward.entityID);
        iconImage.sprite = entity ? entity.Icon : null;
        if (nameText)
            nameText.text = entity ? entity.Name : "";
    }

    /// <summary>
    /// Button click: holds the reward in the controller picker, or lets it go when held.
    /// </summary>
    public void Click()
    {
        UI_NewItemPicker_Controller picker = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        picker.PickSephiriteReward(picker.CurrentSephiriteReward == this ? null : this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The two pickers never hold a reward each.
        if (UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSephiriteReward)
            return;

        UIManager.Instance.GetElement<UI_NewItemPicker>().PickSephiriteReward(this);
    }

    public void OnDrag(PointerEventData eventData) { }

    public void OnEndDrag(PointerEventData eventData)
    {
        UI_NewItemPicker picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (picker.CurrentSephiriteReward == this)
            picker.PickSephiriteReward(null);
    }

    private void OnDisable()
    {
        // A hidden or destroyed element is never left held.
        if (!UIManager.Instance)
            return;

        UI_NewItemPicker picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (picker && picker.CurrentSephiriteReward == this)
            picker.PickSephiriteReward(null);

        UI_NewItemPicker_Controller controller = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        if (controller && controller.CurrentSephiriteReward == this)
            controller.PickSephiriteReward(null);
    }
}
