/*
 * Declares a charm with no behaviour beyond what Charm_Basic provides.
 */
using UnityEngine;

public class Charm_BoltMagicAmmoBonus : Charm_Basic
{
}
