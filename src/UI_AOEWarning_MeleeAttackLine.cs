/*
 * Draws a pooled world-space warning made of two parallel lines on either side of the centre, each
 * paired with an inner sub line. Callers set it up with SetMatrix, SetTime and SetColor, and
 * OnSpawn resets its state. Update drives three stages. While the warning timer runs, the sub
 * lines slide outward onto the main lines and all lines grow from half to full height. An optional
 * short hold follows. Finally the canvas alpha drops until the object despawns itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AOEWarning_MeleeAttackLine : UI_ObjectPoolable
{
	/// <summary>
	/// Warning duration. Its ratio drives both the slide and the height growth.
	/// </summary>
	[Header("Warning Timer")]
	private Timer timer = new Timer(0f);

	private Timer fadeOutTimer = new Timer(0f);

	[Header("Size")]
	public Vector2 size = new Vector2(4f, 5f);

	/// <summary>
	/// How far, in pixels, the sub lines start inside their final spot. SetWidth sets it to a
	/// quarter of the width in pixels, with a minimum of 3.
	/// </summary>
	private float animationOffset = 2f;

	/// <summary>
	/// 0 while the warning runs, 1 while holding at full size, 2 while fading out.
	/// </summary>
	[Header("Fadeout")]
	private int fadingState;

	private float defaultAlpha;

	[Header("Lines")]
	public Image leftLineImage;

	public Image leftLineImage_Sub;

	public Image rightLineImage;

	public Image rightLineImage_Sub;

	private bool changeScale = true;

	private Color defaultColor;

	public override EUIObjectPoolingParent GetParent()
	{
		return EUIObjectPoolingParent.World;
	}

	protected override void Awake()
	{
		base.Awake();
		// Remembers the prefab's alpha so OnSpawn can restore it after a fade.
		defaultAlpha = CanvasGroup.alpha;
	}

	private void Update()
	{
		float num = timer.Ratio;
		if (fadingState == 0)
		{
			if (timer.Update(Time.deltaTime))
			{
				fadingState = 1;
				num = 1f;
			}
			else
			{
				num = timer.Ratio;
			}
		}
		else if (fadingState == 1)
		{
			num = 1f;
			// With a zero hold time this condition never passes, so the lines stay at full size in
			// this stage until despawned some other way.
			if (fadeOutTimer.time > 0f && fadeOutTimer.Update(Time.deltaTime))
			{
				fadingState = 2;
			}
		}
		else if (fadingState == 2)
		{
			num = 1f;
			float num2 = CanvasGroup.alpha;
			// Alpha drops by 4 per second, so fading from alpha 1 takes about 0.25 s.
			num2 -= Time.deltaTime * 4f;
			if (num2 <= 0f)
			{
				Despawn();
				return;
			}
			CanvasGroup.alpha = num2;
		}
		// Example with width 4 and PPU 16: each main line sits 32 px from the centre and the
		// offset is 16. At ratio 0.5 a sub line is 8 px inside its main line, and it reaches the
		// main line at ratio 1.
		float num3 = size.x * base.ParentRoot.PPU * 0.5f;
		float num4 = animationOffset * (1f - num);
		leftLineImage_Sub.rectTransform.anchoredPosition = new Vector2(num3 - num4, num);
		rightLineImage_Sub.rectTransform.anchoredPosition = new Vector2(0f - num3 + num4, num);
		float num5 = num;
		if (!changeScale)
		{
			num5 = 1f;
		}
		// Height scale runs from 0.5 at ratio 0 to 1 at ratio 1. It stays at 1 after TurnOffScale.
		float num6 = Mathf.Lerp(0.5f, 1f, num5);
		leftLineImage.rectTransform.localScale = new Vector3(1f, num6, 1f);
		rightLineImage.rectTransform.localScale = new Vector3(1f, num6, 1f);
		leftLineImage_Sub.rectTransform.localScale = new Vector3(1f, num6, 1f);
		rightLineImage_Sub.rectTransform.localScale = new Vector3(1f, num6, 1f);
	}

	public void SetMatrix(Vector2 size, float angle)
	{
		SetAngle(angle);
		SetWidth(size.x);
		SetHeight(size.y);
		leftLineImage.rectTransform.localScale = new Vector3(1f, 0f, 1f);
		rightLineImage.rectTransform.localScale = new Vector3(1f, 0f, 1f);
		leftLineImage_Sub.rectTransform.localScale = new Vector3(1f, 0f, 1f);
		rightLineImage_Sub.rectTransform.localScale = new Vector3(1f, 0f, 1f);
	}

	public void SetAngle(float angle)
	{
		rectTransform.eulerAngles = new Vector3(0f, 0f, angle);
	}

	public void SetWidth(float width)
	{
		size.x = width;
		float num = size.x * base.ParentRoot.PPU * 0.5f;
		animationOffset = num * 0.5f;
		if (animationOffset < 3f)
		{
			animationOffset = 3f;
		}
		leftLineImage.rectTransform.anchoredPosition = new Vector2(num, 0f);
		rightLineImage.rectTransform.anchoredPosition = new Vector2(0f - num, 0f);
	}

	public void SetHeight(float height)
	{
		size.y = height;
		float num = size.y * base.ParentRoot.PPU;
		leftLineImage.rectTransform.sizeDelta = new Vector2(leftLineImage.rectTransform.sizeDelta.x, num);
		rightLineImage.rectTransform.sizeDelta = new Vector2(rightLineImage.rectTransform.sizeDelta.x, num);
		// Sub lines are 4 px shorter than the main lines.
		leftLineImage_Sub.rectTransform.sizeDelta = new Vector2(leftLineImage_Sub.rectTransform.sizeDelta.x, num - 4f);
		rightLineImage_Sub.rectTransform.sizeDelta = new Vector2(rightLineImage_Sub.rectTransform.sizeDelta.x, num - 4f);
	}

	public void SetTime(float time, float fadeOutTime)
	{
		timer.time = time;
		// Only the sign of fadeOutTime is used. Any positive value gives a fixed 0.05 s hold, and
		// zero or less sets the hold to 0.
		if (!(fadeOutTime <= 0f))
		{
			fadeOutTimer.time = 0.05f;
		}
		else
		{
			fadeOutTimer.time = 0f;
		}
	}

	public void SetColor(Color color)
	{
		// The alpha of the given colour is always replaced with 0.8.
		color.a = 0.8f;
		defaultColor = color;
		leftLineImage.color = color;
		rightLineImage.color = color;
		leftLineImage_Sub.color = color;
		rightLineImage_Sub.color = color;
	}

	public void TurnOffScale()
	{
		changeScale = false;
	}

	public override void OnSpawn()
	{
		fadingState = 0;
		timer.SetTimer();
		fadeOutTimer.SetTimer();
		// Scaling is switched back on at every spawn, so TurnOffScale only takes effect if it is
		// called after spawning.
		changeScale = true;
		CanvasGroup.alpha = defaultAlpha;
	}

	public override void OnDespawn()
	{
	}
}
