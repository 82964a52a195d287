using Mirror;
using UnityEngine;

public class SocialAvatarSpawer : NetworkBehaviour
{
}
