/*
 * Extends ScrollRect so drags can be observed and scrolling switched off. Each drag event reaches
 * the base only while canDrag is true, and the matching callback fires either way.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_CustomScrollRect : ScrollRect
{
    public System.Action onBeginDrag;
    public System.Action onEndDrag;
    public System.Action<PointerEventData> onDrag;
    /// <summary>
    /// Turning this off mid-drag also skips the base end-drag.
    /// </summary>
    public bool canDrag = true;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if(canDrag)
            base.OnBeginDrag(eventData);
        onBeginDrag?.Invoke();
    }
    
    public override void OnDrag(PointerEventData eventData)
    {
        if(canDrag) 
            base.OnDrag(eventData);
        onDrag?.Invoke(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if(canDrag)
            base.OnEndDrag(eventData);
        onEndDrag?.Invoke();
    }
}
