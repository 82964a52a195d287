using Mirror;
using UnityEngine;

public class Unit_MoleChieftain : UnitAvatar
{
}
