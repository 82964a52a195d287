using Mirror;
using UnityEngine;

public class GolemGunRotator : MonoBehaviour
{
}
