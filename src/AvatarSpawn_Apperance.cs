using Mirror;
using UnityEngine;

public class AvatarSpawn_Apperance : NetworkBehaviour
{
}
