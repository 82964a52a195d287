using Mirror;
using UnityEngine;

public class SimpleFlame : MonoBehaviour
{
}
