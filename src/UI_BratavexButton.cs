/*
 * Extends the Unity Button so that pointer hover also makes it the EventSystem's selected object,
 * and leaving clears that selection, which keeps mouse and keyboard/gamepad focus in step.
 * Directional navigation first tries a forced target for that direction. If there is none, it can
 * cast a ray from this button toward the bounding boxes of other interactable selectables. Unity's
 * built-in navigation is the last fallback. While the button is Disabled, its label is tinted with
 * disabledColor; in every other state it gets back the color it had at Awake. Submit input can be
 * turned off, and CanSelect subscribers can veto hover selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_BratavexButton : Button
{
	[Header( "Disable Font Color")]
	public TextMeshProUGUI text;
	/// <summary>
	/// Set only in play mode and only when a label exists; until then DoStateTransition leaves the
	/// label color alone, so edit-mode previews never overwrite it.
	/// </summary>
	private bool colorInitalized;
	public Color disabledColor = Color.gray;
	/// <summary>
	/// Overwritten in Awake with the label's own color and only read after that capture, so this
	/// white initial value never reaches the label.
	/// </summary>
	private Color defaultColor = Color.white;


	/// <summary>
	/// Set from code; when false, OnSubmit is ignored. Pointer clicks arrive through
	/// Button.OnPointerClick, which this flag does not gate.
	/// </summary>
	[HideInInspector]
	public bool allowSubmitInput=true;
    public override void OnSubmit(BaseEventData eventData)
    {
        if ( !allowSubmitInput)
            return;

        base.OnSubmit(eventData);
    }

    /// <summary>
    /// Checked on pointer enter and exit; returning false stops the hover from changing the
    /// selection. With several subscribers, a multicast Func returns only the last one's result.
    /// </summary>
    public event System.Func<bool> CanSelect;

    [Header("Force Nav")]
    [SerializeField] private Selectable forceNavUp;
    [SerializeField] private Selectable forceNavDown;
    [SerializeField] private Selectable forceNavLeft;
    [SerializeField] private Selectable forceNavRight;

    /// <summary>
    /// Once a setter is called with isLock true, later calls for that direction return early, so
    /// the locked target stays; nothing in this class clears a lock.
    /// </summary>
    private bool forceNavUpLock = false;
    private bool forceNavDownLock = false;
    private bool forceNavLeftLock= false;
    private bool forceNavRightLock = false;
    /// <summary>
    /// Example: SetForceNavUp(a, true) followed by SetForceNavUp(b) leaves forceNavUp as a.
    /// </summary>
    public void SetForceNavUp(Selectable selectable, bool isLock=false)
    {
        if (forceNavUpLock) return;
        forceNavUp = selectable;
        forceNavUpLock = isLock;
    }
    public void SetForceNavDown(Selectable selectable, bool isLock = false)
    {
        if (forceNavDownLock) return;
        forceNavDown= selectable;
        forceNavDownLock = isLock;
    }
    public void SetForceNavLeft(Selectable selectable, bool isLock = false)
    {
        if (forceNavLeftLock) return;
        forceNavLeft= selectable;
        forceNavLeftLock = isLock;
    }
    public void SetForceNavRight(Selectable selectable, bool isLock = false)
    {
        if (forceNavRightLock) return;
        forceNavRight= selectable;
        forceNavRightLock = isLock;
    }


    /// <summary>
    /// When true, directional navigation ray casts against other selectables' world-space boxes
    /// before falling back to Unity's navigation.
    /// </summary>
    [Header("AABB Raycast Nav")]
    public bool useAABBNav = false;

    /// <summary>
    /// The color captured here is what DoStateTransition restores whenever the state is not
    /// Disabled.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if ( Application.isPlaying && text != null )
        {
            colorInitalized = true;
            defaultColor = text.color;
        }
    }
    /// <summary>
    /// The base call runs first, so Unity's hover visuals update even when the selection change
    /// below is skipped.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if ( !IsInteractable())
            return;

		if ( CanSelect != null)
			if ( !CanSelect.Invoke())
				return;

        // Guarded because EventSystem.current is null when no EventSystem is active.
        if ( EventSystem.current)
            EventSystem.current.SetSelectedGameObject(this.gameObject);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        // The selection is cleared only if this button still holds it, so a selection that hover
        // has already moved to another object is left alone.
        if ( !IsInteractable())
            return;

		if ( CanSelect != null)
			if ( !CanSelect.Invoke())
				return;


        // 이전에 선택된 객체를 해제, 다른 객체로 넘어가게 됨.
        if ( EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject)
            EventSystem.current.SetSelectedGameObject(null);
    }


    // 위로 찾는 방식
    public override Selectable FindSelectableOnUp()
    {
        // Priority is a usable forced target, then the nearest rect hit by a ray along the
        // button's rotated up axis, then Unity's navigation; the other three directions use the
        // same order.
        if ( forceNavUp != null && forceNavUp.gameObject.activeInHierarchy && forceNavUp.IsInteractable())
        {
            return forceNavUp;
        }
        if ( useAABBNav )
        {
            // Multiplying by transform.rotation turns the local axis into world space, so a
            // rotated button navigates along its own up. A null result falls through to the base
            // lookup.
            var selectable= FindClosestSelectable( transform.rotation * Vector3.up );
            if ( selectable )
                return selectable;

            return base.FindSelectableOnUp();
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
        if ( useAABBNav )
        {
            // Same order as FindSelectableOnUp, with the ray along the rotated down axis.
            var selectable= FindClosestSelectable( transform.rotation * Vector3.down );
            if ( selectable )
                return selectable;

            return base.FindSelectableOnDown();
        }
        else
        {
            return base.FindSelectableOnDown();
        }
    }
    public override Selectable FindSelectableOnLeft()
    {
        if ( forceNavLeft != null && forceNavLeft.gameObject.activeInHierarchy && forceNavLeft.IsInteractable())
        {
            return forceNavLeft;
        }
        if ( useAABBNav )
        {
            var selectable= FindClosestSelectable( transform.rotation * Vector3.left );
            if ( selectable )
                return selectable;

            return base.FindSelectableOnLeft();
        }
        else
        {
            return base.FindSelectableOnLeft();
        }
    }
    public override Selectable FindSelectableOnRight()
    {
        if ( forceNavRight != null && forceNavRight.gameObject.activeInHierarchy && forceNavRight.IsInteractable())
        {
            return forceNavRight;
        }
        if ( useAABBNav )
        {
            var selectable= FindClosestSelectable( transform.rotation * Vector3.right );
            if ( selectable )
                return selectable;

            return base.FindSelectableOnRight();
        }
        else
        {
            return base.FindSelectableOnRight();
        }
    }

    /// <summary>
    /// Scans Selectable.allSelectablesArray, skipping this button, null or destroyed entries,
    /// non-interactable ones and those with navigation mode None. It keeps the one whose box the
    /// ray enters soonest. The direction is normalized, so the distance is in world units. Returns
    /// null when nothing is hit.
    /// </summary>
    public Selectable FindClosestSelectable( Vector3 dir )
    {
        dir = dir.normalized;

        Vector3 pos = transform.position;

        float distance = float.MaxValue;
        Selectable closest = null;
        for (int i = 0; i < Selectable.allSelectablesArray.Length; ++i )
        {
            Selectable sel = Selectable.allSelectablesArray[i];

            if ( sel == this )
                continue;

            if ( sel == null )
                continue;
            if ( !sel.IsInteractable() )
                continue;

            if ( sel.navigation.mode == Navigation.Mode.None )
                continue;

            float d;
            // A selectable without a RectTransform casts to null here, makes RayIntersectsRect
            // return false and is never chosen.
            if ( RayIntersectsRect( pos, dir, sel.transform as RectTransform, out d ) )
            {
                if ( d < distance )
                {
                    distance= d;
                    closest= sel;
                }
            }
        }

        return closest;
    }

    /// <summary>
    /// Builds an axis-aligned world-space box around the rect's four world corners and hands it to
    /// the slab test.
    /// </summary>
    private bool RayIntersectsRect(Vector3 rayOrigin, Vector3 rayDirection, RectTransform rectTransform, out float distance)
    {
        distance = float.MaxValue;

        if ( rectTransform == null )
            return false;

        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners( corners );

        // Corners 0 and 2 only seed the box. The loop over all four corners is needed because on a
        // rotated rect those two are not always the extremes.
        Vector3 aabbMin = corners[0];
        Vector3 aabbMax = corners[2];

        for ( int i = 0; i < 4; i ++)
        {
            aabbMin= Vector3.Min( aabbMin, corners[i]);
            aabbMax= Vector3.Max( aabbMax, corners[i]);
        }

        return RayAABBIntersection(rayOrigin, rayDirection, aabbMin, aabbMax, out distance);
    }

    /// <summary>
    /// Slab test. For each axis it computes the ray parameters where the ray crosses the box's min
    /// and max planes, raising the entry value (distance) and lowering the exit value (tmax); an
    /// empty interval means a miss. Example: origin (0,0,0), direction (0,1,0), box x -1..1, y
    /// 5..7, z 0..0. On x and z the ray is parallel and the origin lies inside. On y, t1 is 5 and
    /// t2 is 7, so the ray hits at distance 5.
    /// </summary>
    bool RayAABBIntersection(Vector3 rayOrigin, Vector3 rayDirection, Vector3 aabbMin, Vector3 aabbMax, out float distance)
    {
        // Starting entry at 0 ignores the part of the ray behind its origin. A box wholly behind
        // gives a negative exit and fails the distance > tmax check, and an origin inside the box
        // yields distance 0.
        distance = 0.0f;
        float tmax = float.MaxValue;

        for ( int i = 0; i < 3; i ++ )
        {
            float rayOriginComponent= rayOrigin[i];
            float rayDirectionComponent = rayDirection[i];
            float aabbMinComponent= aabbMin[i];
            float aabbMaxComponent= aabbMax[i];

            // Near-zero components count as parallel so they are never divided by. A parallel ray
            // hits only if its origin already lies within the box on that axis, so with no z in
            // the direction, a rect on another z plane is rejected.
            if ( Mathf.Abs(rayDirectionComponent) < 0.000001f )
            {
                if ( rayOriginComponent < aabbMinComponent || rayOriginComponent > aabbMaxComponent )
                {
                    return false;
                }
            }
            else
            {
                float t1= (aabbMinComponent - rayOriginComponent) / rayDirectionComponent;
                float t2= (aabbMaxComponent - rayOriginComponent) / rayDirectionComponent;

                // Swapping keeps t1 as the near plane when the direction component is negative.
                if ( t1 > t2 )
                {
                    float temp= t1;
                    t1= t2;
                    t2= temp;
                }

                distance= Mathf.Max(distance, t1 );
                tmax= Mathf.Min( tmax, t2 );

                if ( distance > tmax)
                {
                    return false;
                }
            }
        }

        return distance >= 0;
    }

    /// <summary>
    /// Releases the selection so the EventSystem does not keep a disabled button selected.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        // 이전에 선택된 객체를 해제, 다른 객체로 넘어가게 됨.
        if ( EventSystem.current && EventSystem.current.currentSelectedGameObject == this.gameObject)
            EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Runs after the base transition on every state change; the label is tinted only in play mode
    /// and only after Awake has captured a color.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        if ( text == null)
            return;

        if ( !colorInitalized)
            return;

        if ( Application.isPlaying )
        {
            if ( state == SelectionState.Disabled )
            {
                text.color = disabledColor;
            }
            else
            {
                text.color = defaultColor;
            }
        }
    }
}
