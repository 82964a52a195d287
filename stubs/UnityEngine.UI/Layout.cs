// Stand-in for the Unity UI package (UnityEngine.UI): LayoutElement, the vertical layout group and LayoutRebuilder —
// preferred sizes are computed from the children, and a rebuild stacks a group's children from its top edge.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Overrides the layout sizes of its object; a negative value means "not set".</summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public abstract float preferredWidth { get; }
        public abstract float preferredHeight { get; }

        /// <summary>Places (and, where the group controls it, sizes) the children.</summary>
        internal abstract void SetLayout();

        /// <summary>The active children that take part in the layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var children = new List<RectTransform>();
                foreach (Transform child in transform)
                {
                    if (child is RectTransform rt && child.gameObject.activeInHierarchy && !IgnoresLayout(rt))
                    {
                        children.Add(rt);
                    }
                }

                return children;
            }
        }

        private static bool IgnoresLayout(RectTransform rt)
        {
            LayoutElement element = rt.GetComponent<LayoutElement>();
            return element != null && element.isActiveAndEnabled && element.ignoreLayout;
        }

        /// <summary>As LayoutUtility: a LayoutElement's value when set, else the largest of the object's layout elements.</summary>
        internal static float GetPreferredSize(RectTransform rt, int axis)
        {
            float size = 0f;
            foreach (Component component in rt.GetComponents<Component>())
            {
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }

                if (component is LayoutElement element)
                {
                    float value = axis == 0 ? element.preferredWidth : element.preferredHeight;
                    float min = axis == 0 ? -1f : element.minHeight;
                    if (value >= 0f || min >= 0f)
                    {
                        return Mathf.Max(value, min);
                    }
                }
                else if (component is ILayoutElement layoutElement)
                {
                    size = Mathf.Max(size, axis == 0 ? layoutElement.preferredWidth : layoutElement.preferredHeight);
                }
            }

            return size;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }

        protected float ChildSize(RectTransform child, int axis)
        {
            bool controlled = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            if (controlled)
            {
                return GetPreferredSize(child, axis);
            }

            return axis == 0 ? child.rect.width : child.rect.height;
        }
    }

    /// <summary>Stacks its children from the top edge down.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth
        {
            get
            {
                float width = 0f;
                foreach (RectTransform child in rectChildren)
                {
                    width = Mathf.Max(width, ChildSize(child, 0));
                }

                return width;
            }
        }

        /// <summary>
        /// The sum has no padding or spacing added, unlike Unity's vertical group, which adds both
        /// to the children's preferred heights.
        /// </summary>
        public override float preferredHeight
        {
            get
            {
                float height = 0f;
                foreach (RectTransform child in rectChildren)
                {
                    height += ChildSize(child, 1);
                }

                return height;
            }
        }

        /// <summary>
        /// Children go from the group's top-left corner with no padding, spacing or child
        /// alignment, unlike Unity's vertical group, which applies all three.
        /// </summary>
        internal override void SetLayout()
        {
            Rect area = rectTransform.rect;
            float pos = 0f;
            foreach (RectTransform child in rectChildren)
            {
                float height = ChildSize(child, 1);
                float width = m_ChildControlWidth ? area.width : child.rect.width;
                if (m_ChildControlWidth || m_ChildControlHeight)
                {
                    child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
                    child.sizeDelta = new Vector2(width, height);
                }

                Vector2 pivot = child.pivot;
                Vector3 local = child.localPosition;
                child.localPosition = new Vector3(area.xMin + width * pivot.x, area.yMax - pos - height * (1f - pivot.y), local.z);
                pos += height;
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out every layout group under the root, outer groups first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }

            // Only each group's SetLayout runs here; Unity's rebuild first calculates every
            // element's sizes and also runs other layout controllers such as ContentSizeFitter.
            foreach (LayoutGroup group in layoutRoot.GetComponentsInChildren<LayoutGroup>())
            {
                if (group.isActiveAndEnabled && group.transform is RectTransform)
                {
                    group.SetLayout();
                }
            }
        }
    }
}
