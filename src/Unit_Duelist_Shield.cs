/*
 * Derives from Unit_Duelist without adding any fields or methods.
 */
using FMODUnity;
using Mirror;
using UnityEngine;


public class Unit_Duelist_Shield : Unit_Duelist
{
}
