using UnityEngine;

/// <summary>
/// A cart standing on the rails. A rail switch does not turn while a railcar stands on it.
/// </summary>
public class Railcar : MonoBehaviour
{
}
