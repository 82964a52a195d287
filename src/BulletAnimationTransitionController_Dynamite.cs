/*
 * Appends one transition to the base list, taking the animation from IDLE straight to BURNING with
 * an always-true criterion.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 다이너마이트
/// </summary>
public class BulletAnimationTransitionController_Dynamite : BulletAnimationTransionController
{
	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "BURNING",
			new FSMTransitionCriteria (() => { return true; }), true));

		return list;
	}
}
