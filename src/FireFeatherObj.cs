/*
 * Gives the sprite animator a transition from IDLE to LOOP that is always taken, so it starts
 * looping as soon as it can.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireFeatherObj : MonoBehaviour {
	public Animator2D_SpriteRenderer animator;
	public void Start() {
		animator.SetTransition(new List<FSMTransitionMetadata> {
			new FSMTransitionMetadata("IDLE", "LOOP", new FSMTransitionCriteria(() => { return true; }), true)
		});
	}
}
