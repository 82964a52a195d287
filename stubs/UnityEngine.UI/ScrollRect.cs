// Stand-in for the Unity UI package (UnityEngine.UI): ScrollRect — the normalized scroll position is computed from
// the content's place in the viewport and moves the content when set; a drag moves the content along the enabled axes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [NonSerialized] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private bool m_Dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        private RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // The content's lower edge in the view's space (anchoredPosition is the offset from the view's pivot).
        private float ContentMin(int axis)
        {
            return m_Content.anchoredPosition[axis] + (axis == 0 ? m_Content.rect.xMin : m_Content.rect.yMin);
        }

        private float HiddenLength(int axis, out float viewMin)
        {
            Rect view = viewRect.rect;
            Rect contentRect = m_Content.rect;
            viewMin = axis == 0 ? view.xMin : view.yMin;
            return axis == 0 ? contentRect.width - view.width : contentRect.height - view.height;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null || viewRect == null)
            {
                return 0f;
            }

            float hidden = HiddenLength(axis, out float viewMin);
            if (hidden <= 0f)
            {
                return viewMin > ContentMin(axis) ? 1f : 0f;
            }

            return (viewMin - ContentMin(axis)) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null || viewRect == null)
            {
                return;
            }

            float hidden = Mathf.Max(0f, HiddenLength(axis, out float viewMin));
            float offset = viewMin - value * hidden - ContentMin(axis);
            if (Mathf.Abs(offset) > 0.01f)
            {
                Vector2 position = m_Content.anchoredPosition;
                position[axis] += offset;
                m_Content.anchoredPosition = position;
                // The event fires at once here, while Unity's ScrollRect raises onValueChanged
                // from LateUpdate in a frame where the content moved.
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            m_Dragging = eventData.button == PointerEventData.InputButton.Left && IsActive();
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || m_Content == null)
            {
                return;
            }

            // The raw screen-pixel delta moves the content with no clamping, elasticity or
            // inertia, while Unity turns the pointer into the view's local space and applies the
            // movement type.
            Vector2 position = m_Content.anchoredPosition;
            if (m_Horizontal) position.x += eventData.delta.x;
            if (m_Vertical) position.y += eventData.delta.y;
            m_Content.anchoredPosition = position;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_Dragging = false;
        }
    }
}
