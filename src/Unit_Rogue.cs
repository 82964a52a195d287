/*
 * Declares a unit that adds nothing to UnitAvatar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Mirror;
using Steamworks;
using FMODUnity;

public class Unit_Rogue : UnitAvatar
{
   
}
