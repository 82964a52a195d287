/*
 * Declares a status-instance charm with no members of its own.
 */
using Mirror;
using UnityEngine;

public class Charm_IncreaseAllDamage : Charm_StatusInstance
{
}
