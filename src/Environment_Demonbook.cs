using Mirror;
using UnityEngine;

public class Environment_Demonbook : MonoBehaviour
{
}
