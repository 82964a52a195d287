/*
 * A hiding armadillo used in a scripted event. Hide sets isHiding, which drives the HIDE animation
 * state and raises stagger resistance; on the server it also makes the unit invulnerable and less
 * targetable. The run save records its HP percent when it hides and a flag when it dies.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_MadArmadilloEvent : UnitAvatar
{
	[SyncVar]
	public bool isHiding = false;

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> transList = base.SetAnimationTransition();

		transList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput == false; })));

		transList.Add(new FSMTransitionMetadata("IDLE", "HIDE", new FSMTransitionCriteria(() => { return isHiding; })));
		transList.Add(new FSMTransitionMetadata("HIDE", "IDLE", new FSMTransitionCriteria(() => { return isHiding == false; })));

		return transList;
	}

	public void Hide()
	{
		// Repeat calls return early, so the +100 stagger resist and the canBeTarget decrement are
		// never applied twice.
		if (isHiding)
			return;

		isHiding = true;

		staggerResist += 100;

		if (isServer)
		{
			StartInvulnerable();
			canBeTarget--;
		}

		// Example: an HpRatio of 0.376 saves 37, because the cast truncates.
		SaveManager.CurrentRun.SetInt("ArmadilloHP", (int)(HpRatio * 100));
	}

	public void HideAnimation()
	{
		TopdownRigidbody.enabled = false;
		TopdownActor.bodyRenderer.enabled = false;
		TopdownActor.SetActiveShadow(false);
		HPBar.gameObject.SetActive(false);

		DestroyCurrentSpeechBubble();
	}

	public override void Die(int hitLevel, DamageInstance diedFrom)
	{
		base.Die(hitLevel, diedFrom);

		SaveManager.CurrentRun.SetBool("ArmadilloDead", true);
	}
}
