/*
 * Adds transitions only when the move module is a BulletMoveModule_UniformVector2. IDLE moves to
 * LOOP with an always-true criterion, and IDLE or LOOP switch to FIRED once the move module's
 * CanMove turns true. Any other move module leaves the base list unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 성교대 화살
/// </summary>
public class BulletAnimationTransitionController_DelayedAutoArrow : BulletAnimationTransionController
{
	BulletMoveModule_UniformVector2 uniform;

	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);
		uniform = this.Bullet.MoveModule as BulletMoveModule_UniformVector2;

		if (uniform)
		{
			list.Add (new FSMTransitionMetadata ("IDLE", "LOOP",
				new FSMTransitionCriteria (() => { return true; }), true));

			list.Add (new FSMTransitionMetadata ("IDLE", "FIRED",
				new FSMTransitionCriteria (() => { return uniform && uniform.CanMove; }), false));

			list.Add (new FSMTransitionMetadata ("LOOP", "FIRED",
				new FSMTransitionCriteria (() => { return uniform && uniform.CanMove; }), false));
		}

		return list;
	}
}
