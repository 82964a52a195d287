using UnityEngine;

/// <summary>
/// Black cover in front of the game camera; it hides the scene while its object is active.
/// </summary>
public class BlackScreen : MonoBehaviour
{
}
