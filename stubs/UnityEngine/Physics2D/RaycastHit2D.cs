// Stand-in for the Unity engine (UnityEngine): RaycastHit2D, one result of a 2D ray or shape cast;
// it reads as true when it hit a collider. Its transform is the hit collider's body's, when the collider belongs to one
// (Collider2D.attachedRigidbody), else the collider's.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
}
