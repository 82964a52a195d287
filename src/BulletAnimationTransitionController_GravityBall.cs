/*
 * Appends a single always-true transition from IDLE to LOOP onto the list returned by the base
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 여인 흡수 구체
/// </summary>
public class BulletAnimationTransitionController_GravityBall : BulletAnimationTransionController
{
	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "LOOP",
			new FSMTransitionCriteria (() => { return true; }), true));

		return list;
	}
}
