using UnityEngine;

public class PassiveObjectMetadata : MonoBehaviour
{
}
