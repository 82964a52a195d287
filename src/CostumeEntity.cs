using UnityEngine;

public class CostumeEntity : ScriptableObject
{
}
