// Stand-in for the Unity UI package (UnityEngine.EventSystems): EventSystem — the current one, the selected
// object (selection change calls OnDeselect/OnSelect on the handlers of the old and new object). No pointer device.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly System.Collections.Generic.List<EventSystem> s_EventSystems = new System.Collections.Generic.List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        /// <summary>The most recently enabled event system.</summary>
        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[s_EventSystems.Count - 1] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Remove(this);
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            if (selected == m_CurrentSelected)
            {
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (m_CurrentSelected != null)
                {
                    foreach (IDeselectHandler handler in m_CurrentSelected.GetComponents<IDeselectHandler>())
                    {
                        if (IsLive(handler)) handler.OnDeselect(pointer);
                    }
                }

                m_CurrentSelected = selected;

                if (m_CurrentSelected != null)
                {
                    foreach (ISelectHandler handler in m_CurrentSelected.GetComponents<ISelectHandler>())
                    {
                        if (IsLive(handler)) handler.OnSelect(pointer);
                    }
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>There is no pointer device: the pointer is over no UI object.</summary>
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        // As ExecuteEvents: only components that are active and enabled receive events.
        internal static bool IsLive(object handler)
        {
            return !(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled;
        }
    }
}
