using UnityEngine;

/// <summary>
/// One rail piece, with the sides it connects to; a rail switch rotates the open sides.
/// </summary>
public class Rail : MonoBehaviour
{
    public bool hasUpRail;
    public bool hasDownRail;
    public bool hasLeftRail;
    public bool hasRightRail;
}
