using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The picker of click-to-pick (controller and click) play: what is held sits on the selected
/// object, and a held discarded item is carried along with the selection.
/// </summary>
public class UI_NewItemPicker_Controller : UI_NewItemPicker
{
    protected override Vector3 HeldPosition
    {
        get
        {
            GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            return selected ? selected.transform.position : transform.position;
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (CurrentDraggable)
            CurrentDraggable.transform.position = HeldPosition;
    }

    /// <summary>
    /// Shows the rewards of the opened sephirite (or level-up) to the player for picking.
    /// </summary>
    public void OpenSephiriteReward(PlayerAvatar player, Sephirite sephirite, LevelController levelController)
    {
        if (CurrentSephiriteReward)
            PickSephiriteReward(null);

        UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().Open(player, sephirite, levelController);
    }
}
