using Mirror;
using UnityEngine;

public class CharacterBuff_TempMindControl : CharacterBuff
{
}
