/*
 * Charm type that adds no behavior of its own to Charm_Basic.
 */
using UnityEngine;

public class Charm_ShieldBash : Charm_Basic
{
}
