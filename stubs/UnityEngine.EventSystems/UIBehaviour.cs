// Stand-in for the Unity UI package (UnityEngine.EventSystems): UIBehaviour, the base of the UI components —
// its Unity messages are virtual so UI classes can override them.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
