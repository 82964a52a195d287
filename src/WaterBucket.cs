using UnityEngine;

public class WaterBucket : MonoBehaviour
{
}
