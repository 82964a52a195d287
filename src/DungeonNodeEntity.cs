/*
 * An empty ScriptableObject type that declares no fields or behavior.
 */
using Febucci.UI;
using UnityEngine;

public class DungeonNodeEntity : ScriptableObject
{
}
