/*
 * Adds transitions only when the move module is a BulletMoveModule_Laser. IDLE moves to LOOP with
 * an always-true criterion, and IDLE or LOOP go to END once the destroy module reports
 * IsDestroyed. The laser field serves only as this type check.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 골렘 레이저
/// </summary>
public class BulletAnimationTransitionController_GolemLaser : BulletAnimationTransionController
{
	BulletMoveModule_Laser laser;

	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		laser = this.Bullet.MoveModule as BulletMoveModule_Laser;

		if (laser)
		{
			list.Add (new FSMTransitionMetadata ("IDLE", "LOOP",
				new FSMTransitionCriteria (() => { return true; }), true));

			list.Add (new FSMTransitionMetadata ("IDLE", "END",
				new FSMTransitionCriteria (() => { return this.Bullet.DestroyModule.IsDestroyed; }), false));

			list.Add (new FSMTransitionMetadata ("LOOP", "END",
				new FSMTransitionCriteria (() => { return this.Bullet.DestroyModule.IsDestroyed; }), false));
		}

		return list;
	}
}
