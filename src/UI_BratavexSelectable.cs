/*
 * Gives a plain MonoBehaviour hover-driven selection. Pointer enter makes it the EventSystem's
 * selected object and raises OnSelected. Pointer exit clears the selection only if it still holds
 * it, and raises OnDeselected. Disabling it drops any selection it holds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_BratavexSelectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public System.Action OnSelected;
    public System.Action OnDeselected;

    void OnDisable()
    {
        if ( EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject)
            EventSystem.current.SetSelectedGameObject(null);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 새로운 객체를 선택, 선택된 객체를 변경.
        if ( EventSystem.current )
            EventSystem.current.SetSelectedGameObject(this.gameObject);

        OnSelected?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if ( EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject)
            EventSystem.current.SetSelectedGameObject(null);

        // Raised on every exit, even when another object has already taken the selection.
        OnDeselected?.Invoke();
    }
}
