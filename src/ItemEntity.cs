using UnityEngine;

public class ItemEntity : ScriptableObject
{
}
