/*
 * Implements a left/right option picker as a Selectable holding an index from 0 to
 * numberOfElements - 1. Horizontal move input changes the index instead of moving focus. Up and
 * down use optional forced targets before Unity's navigation. ChangeValue applies the overflow
 * rule and notifies both the C# event and the UnityEvent, while ChangeValueWithoutNotify only
 * clamps and stores. Hover selects and deselects the box the same way as the hover-driven button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.UI.Button;

public class UI_HorizontalSelectionBox : Selectable
{
    public enum OverflowType { Repeat, Clamp }
    public OverflowType overflowType = OverflowType.Repeat;
    public int CurrentSelection {get; private set;}


    /// <summary>
    /// Returning false keeps hover from changing the selection; with several subscribers, only the
    /// last one's result counts.
    /// </summary>
    public event System.Func<bool> CanSelect;
    public event Action<int> OnValueChanged;

    [Header("Force Nav")]
    public Selectable forceNavUp;
    public Selectable forceNavDown;
    public int numberOfElements = 3;

    public UnityEvent<int> ValueChangedCallback = new UnityEvent<int>();

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

		if ( CanSelect != null)
			if ( !CanSelect.Invoke())
				return;

        // 새로운 객체를 선택, 선택된 객체를 변경.
        if ( EventSystem.current )
            EventSystem.current.SetSelectedGameObject(this.gameObject);
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
		if ( CanSelect != null)
			if ( !CanSelect.Invoke())
				return;


        if ( EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject )
            EventSystem.current.SetSelectedGameObject( null );
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if ( EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject)
            EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Left and right are handled here, so navigation never leaves the box sideways.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
    {
        if ( eventData.moveDir == MoveDirection.Left )
        {
            ChangePrev();
        }
        else if ( eventData.moveDir == MoveDirection.Right )
        {
            ChangeNext();
        }
        else
            base.OnMove(eventData);
    }

    public override Selectable FindSelectableOnUp()
    {
        if ( forceNavUp != null && forceNavUp.gameObject.activeInHierarchy && forceNavUp.IsInteractable())
        {
            return forceNavUp;
        }
        else
        {
            return base.FindSelectableOnUp();
        }
    }
    public override Selectable FindSelectableOnDown()
    {
        if ( forceNavDown != null && forceNavDown.gameObject.activeInHierarchy && forceNavDown.IsInteractable())
        {
            return forceNavDown;
        }
        else
        {
            return base.FindSelectableOnDown();
        }
    }

    public void ChangeValue( int idx )
    {
        // Any index below 0 becomes the last one, and any index at or above the count becomes 0.
        // With 3 elements, -1 becomes 2 and 3 becomes 0.
        if ( overflowType == OverflowType.Repeat )
        {
            if ( idx < 0 )
                idx = numberOfElements - 1;
            if ( idx >= numberOfElements)
                idx = 0;
        }
        else if ( overflowType == OverflowType.Clamp )
        {
            idx = Mathf.Clamp( idx, 0, numberOfElements-1 );
        }

        CurrentSelection= idx;
        OnValueChanged?.Invoke(CurrentSelection);

        // Only the UnityEvent is guarded: its exceptions are logged and swallowed, while an
        // exception from an OnValueChanged subscriber propagates.
        try
        {
            ValueChangedCallback?.Invoke(CurrentSelection);
        } catch ( Exception e )
        {
            Debug.LogError($"ValueChangedCallback Error : {e}");
        }
    }

    /// <summary>
    /// Always clamps, whatever overflowType is, and raises no events, so callers must update any
    /// display themselves.
    /// </summary>
    public void ChangeValueWithoutNotify( int idx )
    {
        idx = Mathf.Clamp( idx, 0, numberOfElements-1);
        CurrentSelection= idx;
    }
    public void ChangePrev()
    {
        ChangeValue( CurrentSelection - 1);
    }
    public void ChangeNext()
    {
        ChangeValue( CurrentSelection + 1);
    }
}
