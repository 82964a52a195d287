using Mirror;
using UnityEngine;

public class UnitOverlaySprite : MonoBehaviour
{
}
