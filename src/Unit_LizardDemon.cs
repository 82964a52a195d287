using Mirror;
using UnityEngine;

public class Unit_LizardDemon : UnitAvatar
{
}
