using UnityEngine;

public class FarmAbility : MonoBehaviour
{
}
