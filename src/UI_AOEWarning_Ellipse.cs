/*
 * Sizes and animates a pooled elliptical area warning placed at a world position. Start wires the
 * UI animator so that IDLE moves to a sized idle state chosen by a trigger, and from there to an
 * end state once CanFadeOut holds; the animator handles despawning. SetRadius and SetCustomMode
 * choose the trigger and an image size whose width is twice its height. OnSpawn rewinds the
 * animator for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_AOEWarning_Ellipse : UI_AOEWarning
{
	public Animator2D_UI animator;

	private Trigger animationTrigger24 = new Trigger();

	private Trigger animationTrigger32 = new Trigger();

	private Trigger animationTrigger112Pixel = new Trigger();

	private Trigger animationTrigger180Pixel = new Trigger();

	public override bool DespawnByAnimator => true;

	private void Start()
	{
		List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE24", new FSMTransitionCriteria(animationTrigger24.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE32", new FSMTransitionCriteria(animationTrigger32.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE112PIXEL", new FSMTransitionCriteria(animationTrigger112Pixel.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE", "IDLE180PIXEL", new FSMTransitionCriteria(animationTrigger180Pixel.IsTriggered)));
		list.Add(new FSMTransitionMetadata("IDLE24", "END24", new FSMTransitionCriteria(CanFadeOut)));
		// Both small idle states, 24 and 32, end in END24.
		list.Add(new FSMTransitionMetadata("IDLE32", "END24", new FSMTransitionCriteria(CanFadeOut)));
		list.Add(new FSMTransitionMetadata("IDLE112PIXEL", "END112PIXEL", new FSMTransitionCriteria(CanFadeOut)));
		list.Add(new FSMTransitionMetadata("IDLE180PIXEL", "END180PIXEL", new FSMTransitionCriteria(CanFadeOut)));
		animator.SetTransition(list);
	}

	public override void SetToPosition(Vector3 to)
	{
		base.SetToPosition(to);
		base.transform.position = to;
	}

	public void SetRadius(float radius)
	{
		animationTrigger24.SetValue(value: false);
		animationTrigger32.SetValue(value: false);
		// The cut-off sits just above 1.5. Radius 1.5 gives a 48x24 image, and radius 1.50625 or
		// more gives 64x32.
		if (radius < 1.50625f)
		{
			animationTrigger24.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(48f, 24f);
		}
		else
		{
			animationTrigger32.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(64f, 32f);
		}
	}

	public override void OnSpawn()
	{
		base.OnSpawn();
		// Rewinding sends a reused instance back to IDLE so it can pick a size again.
		animator.SetEntryState();
	}

	public void SetCustomMode(string mode)
	{
		// Recognised modes are the strings 112 and 180, and each keeps a 2:1 ratio (112 gives
		// 112x56). Any other string leaves the triggers and size as they were.
		bool flag = false;
		switch (mode)
		{
		case "112":
			animationTrigger112Pixel.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(112f, 56f);
			flag = true;
			break;
		case "180":
			animationTrigger180Pixel.SetValue(value: true);
			areaImage.rectTransform.sizeDelta = new Vector2(180f, 90f);
			flag = true;
			break;
		}
		if (flag)
		{
			animationTrigger24.SetValue(value: false);
			animationTrigger32.SetValue(value: false);
		}
	}
}
