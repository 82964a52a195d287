/*
 * Appends a transition from IDLE to SHOOT whose criterion is the bullet move module's CanMove, so
 * the shoot animation waits until movement is allowed.
 */
using System.Collections.Generic;

/// <summary>
/// 바늘 키메라 바늘
/// </summary>
public class BulletAnimationTransitionController_Needle : BulletAnimationTransionController
{
	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "SHOOT",
			new FSMTransitionCriteria (() => { return this.Bullet.MoveModule.CanMove; }), false));

		return list;
	}
}
