/*
 * Declares an empty component with no fields or methods.
 */
using System;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

public class GrasslandFloorGenerator : MonoBehaviour
{
}
