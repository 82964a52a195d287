/*
 * Sizes and animates a pooled circular area warning placed at a world position. Start wires the UI
 * animator so that the entry state IDLE moves to whichever sized idle state has its trigger set.
 * Each sized idle state then moves to its matching end state once CanFadeOut holds, and the
 * animator handles despawning. SetRadius or SetCustomMode chooses the trigger and the image size.
 * OnSpawn rewinds the animator so a reused instance starts again from IDLE.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_AOEWarning_Circle : UI_AOEWarning
{
	public Animator2D_UI animator;

	private Trigger animationTrigger24 = new Trigger();

	private Trigger animationTrigger32 = new Trigger();

	private Trigger animationTrigger100Pixel = new Trigger();

	private Trigger animationTrigger112Pixel = new Trigger();

	private Trigger animationTrigger180Pixel = new Trigger();

	public override bool DespawnByAnimator => true;

	private void Start()
	{
		List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE24", new FSMTransitionCriteria(animationTrigger24.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE32", new FSMTransitionCriteria(animationTrigger32.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE100PIXEL", new FSMTransitionCriteria(animationTrigger100Pixel.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE112PIXEL", new FSMTransitionCriteria(animationTrigger112Pixel.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE180PIXEL", new FSMTransitionCriteria(animationTrigger180Pixel.IsTriggered)));
		// Each idle state leads only to its own end state, so the end clip always matches the size
		// that was chosen.
		list.Add(new FSMTransitionMetadata("IDLE24", "END24", new FSMTransitionCriteria(CanFadeOut)));
		list.Add(new FSMTransitionMetadata("IDLE32", "END32", new FSMTransitionCriteria(CanFadeOut)));
		list.Add(new FSMTransitionMetadata("IDLE100PIXEL", "END100PIXEL", new FSMTransitionCriteria(CanFadeOut)));
		list.Add(new FSMTransitionMetadata("IDLE112PIXEL", "END112PIXEL", new FSMTransitionCriteria(CanFadeOut)));
		list.Add(new FSMTransitionMetadata("IDLE180PIXEL", "END180PIXEL", new FSMTransitionCriteria(CanFadeOut)));
		animator.SetTransition(list);
	}

	public override void SetToPosition(Vector3 to)
	{
		base.SetToPosition(to);
		// The transform itself is moved to the target point in addition to the base call.
		base.transform.position = to;
	}

	public void SetRadius(float radius)
	{
		// Both radius triggers are cleared first, so only one of them is set after the call.
		// Radius 1.5 picks the 48-pixel art and radius 1.6 picks the 64-pixel art.
		animationTrigger24.SetValue(value: false);
		animationTrigger32.SetValue(value: false);
		if (radius <= 1.5f)
		{
			animationTrigger24.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(48f, 48f);
		}
		else
		{
			animationTrigger32.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(64f, 64f);
		}
	}

	public void SetCustomMode(string mode)
	{
		// An unrecognised mode changes nothing. A recognised mode sets its own trigger and size,
		// then clears the radius triggers so an earlier SetRadius call cannot compete with it.
		bool flag = false;
		switch (mode)
		{
		case "100x100Donut":
			animationTrigger100Pixel.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(100f, 100f);
			flag = true;
			break;
		case "112x112":
			animationTrigger112Pixel.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(112f, 112f);
			flag = true;
			break;
		case "180x180":
			animationTrigger180Pixel.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(180f, 180f);
			flag = true;
			break;
		}
		if (flag)
		{
			animationTrigger24.SetValue(value: false);
			animationTrigger32.SetValue(value: false);
		}
	}

	public override void OnSpawn()
	{
		base.OnSpawn();
		// Without this rewind, a pooled instance would stay in the end state of its previous use.
		animator.SetEntryState();
	}
}
