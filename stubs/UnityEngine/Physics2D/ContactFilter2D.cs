// Stand-in for the Unity engine (UnityEngine): ContactFilter2D, which colliders a collider query keeps
// (by layer mask when useLayerMask; trigger colliders only when useTriggers).
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Passes(Collider2D collider)
        {
            if (!useTriggers && collider.isTrigger) return false;
            if (useLayerMask && (layerMask.value & (1 << collider.gameObject.layer)) == 0) return false;
            return true;
        }
    }
}
