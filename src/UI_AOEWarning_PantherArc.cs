/*
 * Shows a pooled ground-level arc warning. While the timer runs, the line group scales up from 0.9
 * to full size. When the timer finishes, the canvas alpha drops by 4 per second until the object
 * despawns itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AOEWarning_PantherArc : UI_ObjectPoolable
{
	public CanvasGroup canvasGroup;

	public Image arcImage;

	public Image lineImage;

	public RectTransform lineParent;

	private Timer timer = new Timer(0f);

	private Color defaultColor;

	private int fadingState;

	public override EUIObjectPoolingParent GetParent()
	{
		return EUIObjectPoolingParent.GroundWorld;
	}

	private void Update()
	{
		if (fadingState != 0)
		{
			float num = base.CanvasGroup.alpha;
			num -= Time.deltaTime * 4f;
			if (num <= 0f)
			{
				Despawn();
				return;
			}
			base.CanvasGroup.alpha = num;
		}
		else if (timer.Update(Time.deltaTime))
		{
			fadingState = 1;
		}
		else
		{
			float ratio = timer.Ratio;
			// Scale is 0.9 at ratio 0, 0.95 at ratio 0.5, and 1 at ratio 1.
			Vector3 localScale = (1f - (1f - ratio) * 0.1f) * Vector3.one;
			lineParent.localScale = localScale;
		}
	}

	public void SetTime(float time)
	{
		timer.time = time;
	}

	public void SetColor(Color color)
	{
		defaultColor = color;
		arcImage.color = color;
		lineImage.color = color;
	}

	public override void OnSpawn()
	{
		timer.SetTimer();
		fadingState = 0;
		canvasGroup.alpha = 1f;
	}

	public override void OnDespawn()
	{
	}
}
