/*
 * Declares a Charm_Basic subclass with no members of its own.
 */
using UnityEngine;

public class Charm_AddMaxRage : Charm_Basic
{
}
