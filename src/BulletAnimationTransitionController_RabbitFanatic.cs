/*
 * Builds a repeating cycle on top of the base transitions. IDLE goes straight to READY, READY goes
 * to SHOOT when the move module allows movement, and SHOOT passes to SHOOT_LOOP. SHOOT_LOOP goes
 * to TRANSFORM once movement stops, and TRANSFORM returns to READY.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletAnimationTransitionController_RabbitFanatic : BulletAnimationTransionController
{
	BulletMoveModule_RabbitFanatic fanatic;

	protected override List<FSMTransitionMetadata> GetTransition (Animator2D_Basic animator)
	{
		// The cast result is not null-checked, so the CanMove criteria below require the move
		// module to be a BulletMoveModule_RabbitFanatic.
		fanatic = this.Bullet.MoveModule as BulletMoveModule_RabbitFanatic;

		var list = base.GetTransition (animator);

		list.Add (new FSMTransitionMetadata ("IDLE", "READY",
			new FSMTransitionCriteria (() => { return true; }), true));

		list.Add (new FSMTransitionMetadata ("READY", "SHOOT",
			new FSMTransitionCriteria (() => { return fanatic.CanMove; }), false));

		list.Add (new FSMTransitionMetadata ("SHOOT", "SHOOT_LOOP",
			new FSMTransitionCriteria (() => { return true; }), true));

		list.Add (new FSMTransitionMetadata ("SHOOT_LOOP", "TRANSFORM",
			new FSMTransitionCriteria (() => { return !fanatic.CanMove; }), false));

		list.Add (new FSMTransitionMetadata ("TRANSFORM", "READY",
			new FSMTransitionCriteria (() => { return true; }), true));

		return list;
	}
}
