using Mirror;
using UnityEngine;

public class CharacterDebuff_Burn : CharacterDebuff
{
}
