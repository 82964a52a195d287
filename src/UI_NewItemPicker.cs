using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Holds what the player picked up with the mouse (dragging): an inventory or shop item icon, a
/// replenishment, a sephirite reward, a discarded (temporary) item or a skill icon, one at a time.
/// The held thing's image follows the mouse; the panels it is dropped on read what is held and
/// release it.
/// </summary>
public class UI_NewItemPicker : UIBase
{
    /// <summary>
    /// Shows the held thing's sprite.
    /// </summary>
    public Image pickedImage;

    public StudioEventEmitter pickSoundEvent;
    public StudioEventEmitter putSoundEvent;

    private Vector3 draggableOrigin;

    public UI_NewInventoryIcon CurrentPickedUp { get; private set; }

    public UI_ReplenishmentIcon CurrentReplenishment { get; private set; }

    public UI_SephiriteRewardElement CurrentSephiriteReward { get; private set; }

    public UI_DraggableTempItemIcon CurrentDraggable { get; private set; }

    public UI_PlayerSkillIcon CurrentPlayerSkillIcon { get; private set; }

    /// <summary>
    /// True while anything is held.
    /// </summary>
    public bool CurrentAny => CurrentPickedUp || CurrentReplenishment || CurrentSephiriteReward || CurrentDraggable || CurrentPlayerSkillIcon;

    /// <summary>
    /// Holds an item icon (null releases it). The sound plays when playSound is set.
    /// </summary>
    public void PickItemIcon(UI_NewInventoryIcon icon, bool playSound = true)
    {
        Release();
        CurrentPickedUp = icon;
        Show(icon ? icon.iconImage.sprite : null, playSound);
    }

    public void PickReplenishment(UI_ReplenishmentIcon icon)
    {
        Release();
        CurrentReplenishment = icon;
        Show(icon ? icon.icon.sprite : null, true);
    }

    public void PickSephiriteReward(UI_SephiriteRewardElement reward)
    {
        Release();
        CurrentSephiriteReward = reward;
        Show(reward ? reward.iconImage.sprite : null, true);
    }

    public void PickPlayerSkillIcon(UI_PlayerSkillIcon icon)
    {
        Release();
        CurrentPlayerSkillIcon = icon;
        Show(icon ? icon.icon.sprite : null, true);
    }

    /// <summary>
    /// Holds a discarded item (null releases it). With deinitialize the released item's icon goes
    /// back to where it was picked up.
    /// </summary>
    public void PickDraggable(UI_DraggableTempItemIcon draggable, bool deinitialize = false)
    {
        if (deinitialize && CurrentDraggable)
            CurrentDraggable.transform.localPosition = draggableOrigin;

        Release();
        CurrentDraggable = draggable;
        if (draggable)
            draggableOrigin = draggable.transform.localPosition;

        // The discarded item's own icon is carried, so no image is shown for it.
        Show(null, true);
    }

    private void Release()
    {
        CurrentPickedUp = null;
        CurrentReplenishment = null;
        CurrentSephiriteReward = null;
        CurrentDraggable = null;
        CurrentPlayerSkillIcon = null;
    }

    private void Show(Sprite sprite, bool playSound)
    {
        if (pickedImage)
        {
            pickedImage.sprite = sprite;
            pickedImage.gameObject.SetActive(sprite);
            if (sprite)
                pickedImage.rectTransform.position = HeldPosition;
        }

        if (playSound)
        {
            StudioEventEmitter sound = CurrentAny ? pickSoundEvent : putSoundEvent;
            if (sound)
                sound.Play();
        }
    }

    /// <summary>
    /// Where the held image is drawn: at the mouse.
    /// </summary>
    protected virtual Vector3 HeldPosition => Mouse.current != null ? (Vector3)Mouse.current.position.ReadValue() : Vector3.zero;

    protected virtual void LateUpdate()
    {
        if (pickedImage && pickedImage.gameObject.activeSelf)
            pickedImage.rectTransform.position = HeldPosition;
    }
}
