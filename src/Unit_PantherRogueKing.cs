using Mirror;
using UnityEngine;

public class Unit_PantherRogueKing : UnitAvatar
{
}
