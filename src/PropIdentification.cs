using UnityEngine;

public class PropIdentification : MonoBehaviour
{
}
