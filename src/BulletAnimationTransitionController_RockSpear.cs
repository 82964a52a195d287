/*
 * Appends a single always-true transition from IDLE to SHOOT onto the transitions returned by the
 * base controller.
 */
using System.Collections.Generic;

public class BulletAnimationTransitionController_RockSpear : BulletAnimationTransionController
{
	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "SHOOT",
			new FSMTransitionCriteria (() => { return true; }), true));

		return list;
	}
}
