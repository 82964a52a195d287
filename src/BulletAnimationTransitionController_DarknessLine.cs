/*
 * Adds transitions only when the bullet's move module is a BulletMoveModule_AskardLaser. IDLE
 * waits for the laser's isStart flag before going to FIRE, FIRE moves on to LOOP, and FIRE or LOOP
 * go to END once the destroy module reports IsDestroyed. With any other move module the base list
 * comes back unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 어스크 최종 방사형 레이저
/// </summary>
public class BulletAnimationTransitionController_DarknessLine : BulletAnimationTransionController
{
	BulletMoveModule_AskardLaser laser;

	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		var list = base.GetTransition (animator);

		laser = this.Bullet.MoveModule as BulletMoveModule_AskardLaser;

		if (laser)
		{
			list.Add (new FSMTransitionMetadata ("IDLE", "FIRE",
				new FSMTransitionCriteria (() => { return laser.isStart; }), false));

			list.Add (new FSMTransitionMetadata ("FIRE", "LOOP",
				new FSMTransitionCriteria (() => { return true; }), true));

			list.Add (new FSMTransitionMetadata ("FIRE", "END",
				new FSMTransitionCriteria (() => { return this.Bullet.DestroyModule.IsDestroyed; }), false));
			
			list.Add (new FSMTransitionMetadata ("LOOP", "END",
				new FSMTransitionCriteria (() => { return this.Bullet.DestroyModule.IsDestroyed; }), false));
		}

		return list;
	}
}
