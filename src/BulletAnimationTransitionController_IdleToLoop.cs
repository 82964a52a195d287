/*
 * Appends one always-true IDLE to LOOP transition to whatever the base controller returns.
 */
using System.Collections.Generic;

public class BulletAnimationTransitionController_IdleToLoop : BulletAnimationTransionController
{
	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "LOOP",
			new FSMTransitionCriteria (() => { return true; }), true));

		return list;
	}
}
