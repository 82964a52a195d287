#region

using Mirror;
using UnityEngine;
using Hellmade.Sound;

#endregion

/// <summary>
/// Duelist unit with no behaviour beyond UnitAvatar.
/// </summary>
public class Unit_Duelist : UnitAvatar
{
}
