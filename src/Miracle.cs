using UnityEngine;

public class Miracle : MonoBehaviour
{
}
