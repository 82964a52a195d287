// Stand-in for the Unity engine (UnityEngine): CapsuleDirection2D, the long axis of a capsule.
namespace UnityEngine
{
    public enum CapsuleDirection2D
    {
        Vertical = 0,
        Horizontal = 1,
    }
}
