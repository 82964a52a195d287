using Mirror;
using UnityEngine;

public class Unit_BirdDemon : UnitAvatar
{
}
