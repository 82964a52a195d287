/*
 * Adds nothing to ActiveSkill; all of its behaviour is inherited unchanged.
 */
using Mirror;
using UnityEngine;

public class ActiveSkill_WhirlWind : ActiveSkill
{

}
