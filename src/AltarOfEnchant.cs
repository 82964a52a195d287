using UnityEngine;

public class AltarOfEnchant : MonoBehaviour
{
}
