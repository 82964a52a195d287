using Mirror;
using UnityEngine;

public class CommonOverlaySprite : MonoBehaviour
{
}
