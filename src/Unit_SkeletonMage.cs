using UnityEngine;


public class Unit_SkeletonMage : UnitAvatar
{
}
