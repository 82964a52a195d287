using Mirror;
using UnityEngine;

public class HeavyExplosionFxCreator : MonoBehaviour
{
}
