/*
 * Declares a charm type that adds no members beyond Charm_Basic.
 */
using UnityEngine;

public class Charm_MagicDash : Charm_Basic
{
}
