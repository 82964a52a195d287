using UnityEngine;

/// <summary>
/// Base of the tooltips. Open shows the data handed by an opener (<see cref="IUITooltipOpener"/>)
/// beside the opener's rect, or on a UI or world target attached after it; the tooltip stays while
/// the opener is showing it and closes itself once the opener stops (deselect, disable, destroy).
/// </summary>
public class UI_BaseTooltip : UIBase
{
    [Header("Tooltip")]
    /// <summary>
    /// Area the tooltip is kept inside (its anchored position is measured from its lower left
    /// corner). Defaults to the parent rect.
    /// </summary>
    public RectTransform tooltipRoot;

    /// <summary>
    /// True when the tooltip is placed on the left of its opener because the right side has no room.
    /// </summary>
    protected bool flipX;

    /// <summary>
    /// A UI target the tooltip is centred on instead of its opener (<see cref="AttachToUITarget"/>).
    /// </summary>
    protected RectTransform attachedUITarget;

    /// <summary>
    /// A world object the tooltip follows (<see cref="AttachToWorldTarget"/>).
    /// </summary>
    protected Transform attachedWorldTarget;

    private RectTransform attachedRect;

    private Vector2 attachedOffset;

    private Vector2 worldPivot;

    private Vector3 worldOffset;

    /// <summary>
    /// The opener that shows this tooltip now.
    /// </summary>
    public IUITooltipOpener Target { get; private set; }

    /// <summary>
    /// The data shown now.
    /// </summary>
    public ITooltip TooltipObject { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        if (!tooltipRoot)
            tooltipRoot = transform.parent as RectTransform;
    }

    /// <summary>
    /// Shows data for the opener, placed at offset (pixels) from the opener's rect. The opener is
    /// marked showing with this as its last tooltip; a previous opener loses the tooltip.
    /// </summary>
    public virtual void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        if (Target != null && Target != target && Target.LastTooltip == this)
            Target.Showing = false;

        Target = target;
        TooltipObject = data;
        attachedRect = attached;
        attachedOffset = offset;
        attachedUITarget = null;
        attachedWorldTarget = null;

        if (target != null)
        {
            target.Showing = true;
            target.LastTooltip = this;
        }

        Open();
        transform.SetAsLastSibling();
        SetPositionToTarget();
    }

    /// <summary>
    /// Centres the tooltip on a UI target (e.g. a fixed tooltip slot of a panel).
    /// </summary>
    public void AttachToUITarget(RectTransform target)
    {
        attachedUITarget = target;
        attachedWorldTarget = null;
        SetPositionToTarget();
    }

    /// <summary>
    /// Makes the tooltip follow a world object, with pivot as its own pivot and offset in world units.
    /// </summary>
    public virtual void AttachToWorldTarget(Transform target, Vector2 pivot, Vector3 offset)
    {
        attachedWorldTarget = target;
        attachedUITarget = null;
        worldPivot = pivot;
        worldOffset = offset;
        SetPositionToTarget();
    }

    protected virtual void LateUpdate()
    {
        if (Target == null || !Target.Showing || (Target is Behaviour b && (!b || !b.isActiveAndEnabled)))
        {
            Close();
            return;
        }

        SetPositionToTarget();
    }

    /// <summary>
    /// Places the tooltip on its UI target, world target or beside its opener, kept inside tooltipRoot.
    /// </summary>
    protected virtual void SetPositionToTarget()
    {
        if (attachedUITarget)
        {
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.position = attachedUITarget.position;
            flipX = false;
            return;
        }

        if (attachedWorldTarget)
        {
            rectTransform.pivot = worldPivot;
            rectTransform.position = attachedWorldTarget.position + worldOffset;
            flipX = false;
            return;
        }

        if (!attachedRect)
            return;

        // Top left corner of the tooltip at the opener plus offset; flipped to the left side when
        // the right edge would run past the root.
        rectTransform.pivot = new Vector2(0f, 1f);
        rectTransform.position = attachedRect.position + (Vector3)attachedOffset;

        if (!tooltipRoot)
            return;

        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;

        Vector2 local = tooltipRoot.InverseTransformPoint(attachedRect.position);
        Vector2 rootSize = tooltipRoot.sizeDelta;
        Vector2 position = local + rootSize * tooltipRoot.pivot + attachedOffset;
        Vector2 size = rectTransform.sizeDelta;

        flipX = position.x + size.x > rootSize.x;
        if (flipX)
        {
            position.x = local.x + rootSize.x * tooltipRoot.pivot.x - attachedOffset.x;
            rectTransform.pivot = new Vector2(1f, 1f);
            position.x = Mathf.Max(position.x, size.x);
        }

        position.y = Mathf.Clamp(position.y, size.y, Mathf.Max(size.y, rootSize.y));
        rectTransform.anchoredPosition = position;
    }

    public override void OnClosed()
    {
        if (Target != null && Target.LastTooltip == this)
            Target.Showing = false;

        Target = null;
        attachedUITarget = null;
        attachedWorldTarget = null;
        attachedRect = null;
    }
}
