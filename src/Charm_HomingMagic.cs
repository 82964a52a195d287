/*
 * Adds no members; all behaviour comes from Charm_StatusInstance.
 */
using UnityEngine;
using Mirror;

public class Charm_HomingMagic : Charm_StatusInstance
{
}
