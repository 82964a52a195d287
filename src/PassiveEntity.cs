using UnityEngine;

public class PassiveEntity : ScriptableObject
{
}
