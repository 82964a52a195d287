// Stand-in for the Unity engine (UnityEngine): Rigidbody2D, the body the colliders on its object and under it belong to
// (Collider2D.attachedRigidbody); a 2D hit names the body's transform. The game moves its units itself
// (TopdownRigidbody): the body here simulates nothing.
namespace UnityEngine
{
    public sealed class Rigidbody2D : Component { }
}
