using UnityEngine;

public class CostumeSkinEntity : ScriptableObject
{
}
