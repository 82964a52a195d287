/*
 * Declares an empty component with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GrasslandFloorEditor : MonoBehaviour
{
}
