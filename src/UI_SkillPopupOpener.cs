/*
 * Records in a flag whether the pointer is over this element. Entering sets the flag, and leaving
 * or disabling the component clears it; pointer exit reuses the OnDisable logic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_SkillPopupOpener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public ActiveSkillEntity connected;

    bool isPopupOpened = false;

    private void OnDisable()
    {
        if (isPopupOpened)
        {
            isPopupOpened = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isPopupOpened = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDisable();
    }
}
