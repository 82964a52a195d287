using UnityEngine;

public class MysticPot : MonoBehaviour
{
}
