/*
 * Makes an arrow image step its selection box on pointer down. A positive direction calls
 * ChangeNext, a negative one calls ChangePrev, and zero does nothing. Hover swaps to enterSprite,
 * and exit or disabling restores normalSprite so the arrow is not left highlighted.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class UI_HorizontalSelectionBox_Arrow : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image image;

    public Sprite normalSprite;
    public Sprite enterSprite;

    [HideInInspector]
    public int direction = 1;
    public UI_HorizontalSelectionBox parent;
    void OnDisable()
    {
        image.sprite= normalSprite;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if ( direction > 0 )
            parent.ChangeNext();
        else if ( direction < 0 )
            parent.ChangePrev();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        image.sprite= enterSprite;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        image.sprite= normalSprite;
    }
}
