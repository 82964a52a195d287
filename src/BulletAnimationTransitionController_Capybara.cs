/*
 * Builds on the base bullet animation transitions: IDLE moves to LOOP with an always-true
 * criterion, and both IDLE and LOOP move to END once the bullet's destroy module reports
 * IsDestroyed.
 */
using System.Collections.Generic;

public class BulletAnimationTransitionController_Capybara : BulletAnimationTransionController
{
	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "LOOP",
			new FSMTransitionCriteria (() => { return true; }), true));

		list.Add (new FSMTransitionMetadata ("LOOP", "END",
			new FSMTransitionCriteria (() => { return this.Bullet.DestroyModule.IsDestroyed; }), false));

		list.Add (new FSMTransitionMetadata ("IDLE", "END",
			new FSMTransitionCriteria (() => { return this.Bullet.DestroyModule.IsDestroyed; }), false));

		return list;
	}
}
