/*
 * Draws a pooled world-space rectangular warning with four edge lines, each paired with a sub
 * line. As the warning timer advances, each sub line slides from inside the rectangle out to its
 * edge. SetMatrix sets the rotation and size, SetTime sets the warning and hold durations, and
 * OnSpawn resets the stage, timers and alpha. After the warning and hold timers finish, alpha
 * falls by one per second until the object despawns itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AOEWarning_MeleeAttackLine_Windmill : UI_ObjectPoolable
{
	/// <summary>
	/// Built with useTimeScale and applyStatusEffect switched off, unlike the hold timer.
	/// </summary>
	[Header("Warning Timer")]
	private Timer timer = new Timer(0f, useTimeScale: false, applyStatusEffect: false);

	private Timer fadeOutTimer = new Timer(0f);

	[Header("Size")]
	public Vector2 size = new Vector2(4f, 5f);

	/// <summary>
	/// Starting inward offsets of the sub lines in pixels. SetSize sets each to a quarter of the
	/// matching side in pixels, with a minimum of 3.
	/// </summary>
	private float animationOffsetX = 2f;

	private float animationOffsetY = 2f;

	/// <summary>
	/// 0 while warning, 1 while holding, 2 while fading.
	/// </summary>
	[Header("Fadeout")]
	private int fadingState;

	private float defaultAlpha;

	[Header("Lines")]
	public Image leftLineImage;

	public Image leftLineImage_Sub;

	public Image rightLineImage;

	public Image rightLineImage_Sub;

	public Image topLineImage;

	public Image topLineImage_Sub;

	public Image bottomLineImage;

	public Image bottomLineImage_Sub;

	private Color defaultColor;

	public override EUIObjectPoolingParent GetParent()
	{
		return EUIObjectPoolingParent.World;
	}

	protected override void Awake()
	{
		base.Awake();
		defaultAlpha = CanvasGroup.alpha;
	}

	private void Update()
	{
		float num = timer.Ratio;
		if (fadingState == 0)
		{
			// The ratio is read after the update, so the frame on which the timer finishes already
			// uses its final ratio.
			if (timer.Update(Time.deltaTime))
			{
				fadingState = 1;
			}
			num = timer.Ratio;
		}
		else if (fadingState == 1)
		{
			num = 1f;
			if (fadeOutTimer.Update(Time.deltaTime))
			{
				fadingState = 2;
			}
		}
		else if (fadingState == 2)
		{
			num = 1f;
			float num2 = CanvasGroup.alpha;
			// Alpha drops by 1 per second. The object despawns only once alpha goes below zero,
			// not when it reaches exactly zero.
			num2 -= Time.deltaTime;
			if (num2 < 0f)
			{
				Despawn();
				return;
			}
			CanvasGroup.alpha = num2;
		}
		// Half-width and half-height in pixels. Each sub line sits its offset times (1 - ratio)
		// inside its edge: the left and right lines move along x, and the top and bottom lines
		// along y.
		float num3 = size.x * base.ParentRoot.PPU * 0.5f;
		float num4 = size.y * base.ParentRoot.PPU * 0.5f;
		float num5 = animationOffsetX * (1f - num);
		float num6 = animationOffsetY * (1f - num);
		leftLineImage_Sub.rectTransform.anchoredPosition = new Vector2(num3 - num5, 0f);
		rightLineImage_Sub.rectTransform.anchoredPosition = new Vector2(0f - num3 + num5, 0f);
		topLineImage_Sub.rectTransform.anchoredPosition = new Vector2(0f, 0f - num4 + num6);
		bottomLineImage_Sub.rectTransform.anchoredPosition = new Vector2(0f, num4 - num6);
	}

	public void SetMatrix(Vector2 size, float angle)
	{
		SetAngle(angle);
		SetSize(size);
	}

	public void SetAngle(float angle)
	{
		rectTransform.eulerAngles = new Vector3(0f, 0f, angle);
	}

	public void SetSize(Vector2 size)
	{
		this.size = size;
		float num = size.x * base.ParentRoot.PPU * 0.5f;
		float num2 = size.y * base.ParentRoot.PPU * 0.5f;
		// Example: size (4, 2) at PPU 16 gives a half-width of 32 and a half-height of 16, so the
		// offsets are 8 and 4.
		animationOffsetX = num * 0.5f;
		if (animationOffsetX < 3f)
		{
			animationOffsetX = 3f;
		}
		animationOffsetY = num2 * 0.5f;
		if (animationOffsetY < 3f)
		{
			animationOffsetY = 3f;
		}
		leftLineImage.rectTransform.anchoredPosition = new Vector2(num, 0f);
		rightLineImage.rectTransform.anchoredPosition = new Vector2(0f - num, 0f);
		topLineImage.rectTransform.anchoredPosition = new Vector2(0f, 0f - num2);
		bottomLineImage.rectTransform.anchoredPosition = new Vector2(0f, num2);
		// Line length is 24 px per 3.5 world units; for example, height 7 gives 48 px. The left
		// and right lines follow the height, and the top and bottom lines follow the width.
		leftLineImage.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.y / 3.5f));
		leftLineImage_Sub.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.y / 3.5f));
		rightLineImage.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.y / 3.5f));
		rightLineImage_Sub.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.y / 3.5f));
		topLineImage.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.x / 3.5f));
		topLineImage_Sub.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.x / 3.5f));
		bottomLineImage.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.x / 3.5f));
		bottomLineImage_Sub.rectTransform.sizeDelta = new Vector2(1f, 24f * (size.x / 3.5f));
	}

	public void SetTime(float time, float fadeOutTime)
	{
		timer.time = time;
		// The hold is shortened by 0.1 s and clamped at zero: 0.5 gives 0.4, and 0.05 gives 0.
		fadeOutTimer.time = fadeOutTime - 0.1f;
		if (fadeOutTimer.time < 0f)
		{
			fadeOutTimer.time = 0f;
		}
	}

	public void SetColor(Color color)
	{
		defaultColor = color;
		leftLineImage.color = color;
		rightLineImage.color = color;
		topLineImage.color = color;
		bottomLineImage.color = color;
		leftLineImage_Sub.color = color;
		rightLineImage_Sub.color = color;
		topLineImage_Sub.color = color;
		bottomLineImage_Sub.color = color;
	}

	public override void OnSpawn()
	{
		fadingState = 0;
		timer.SetTimer();
		fadeOutTimer.SetTimer();
		// Restoring alpha here undoes the fade of the previous use.
		CanvasGroup.alpha = defaultAlpha;
	}

	public override void OnDespawn()
	{
	}
}
