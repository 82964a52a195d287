using Mirror;
using UnityEngine;

public class FireSparkSpawner : MonoBehaviour
{
}
