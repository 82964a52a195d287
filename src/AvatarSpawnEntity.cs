using Mirror;
using UnityEngine;

public class AvatarSpawnEntity : ScriptableObject
{
}
