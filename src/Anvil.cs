using UnityEngine;

public class Anvil : MonoBehaviour
{
}
