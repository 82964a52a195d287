using Mirror;
using UnityEngine;

public class Unit_HugeSkeleton : UnitAvatar
{
}
