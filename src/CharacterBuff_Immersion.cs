using Mirror;
using UnityEngine;

public class CharacterBuff_Immersion : CharacterBuff
{
}
