/*
 * Drives two gauge images from gaugeRatio each frame and shows a full-charge overlay at ratio 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_KatanaBar : MonoBehaviour
{
	public float gaugeRatio;
	private float prevGaugeRatio;
	public Image valueImage;
	public Image effectImage;
	public CanvasGroup fullChargedImageCanvasGroup;
	public float fill100Percent = 0.375f;
	public float fill0Percent = 0.125f;

	private void Update()
	{
		// Lerp clamps the ratio and maps it into the fill range, e.g. 0.5 gives 0.25 with the
		// defaults.
		valueImage.fillAmount = Mathf.Lerp(fill0Percent, fill100Percent, gaugeRatio);
		effectImage.fillAmount = Mathf.Lerp(fill0Percent, fill100Percent, gaugeRatio);
		
		if (gaugeRatio >= 1.0f)
		{
			float alpha = fullChargedImageCanvasGroup.alpha;
			if (prevGaugeRatio < 1.0f){ alpha = 1.0f; }
			alpha = Mathf.MoveTowards(alpha, 1.0f, 4.0f * Time.deltaTime);
			fullChargedImageCanvasGroup.alpha = 1.0f;
		}
		else
		{
			float alpha = fullChargedImageCanvasGroup.alpha;
			// Fades out at 2 per second, so a full overlay vanishes in half a second.
			alpha = Mathf.MoveTowards(alpha, 0.0f, 2.0f * Time.deltaTime);
			fullChargedImageCanvasGroup.alpha = alpha;
		}
		
		prevGaugeRatio = gaugeRatio;
	}
}
