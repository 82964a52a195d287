/*
 * Sets a TextMeshPro label's font size to the font asset's point size times scaleFactor, or 10
 * times scaleFactor when no font is set. That size is then multiplied by a factor for the chosen
 * category, which differs slightly on QHD for some categories. It runs on enable and can be called
 * again after the resolution changes.
 */
using TMPro;
using UnityEngine;

public class UI_PixelPerfectFontSizing : MonoBehaviour
{
	public TextMeshProUGUI text;

	public EPixelPerfectFontSize fontSize;
	public float scaleFactor = 1f;

	private void OnEnable()
	{
		UpdateFontSize();
	}

	public void UpdateFontSize()
	{
		if (!text)
		{
			return;
		}

		float currentFontSize = text.fontSize;
		float targetFontSize;
		if (text.font)
		{
			targetFontSize = text.font.faceInfo.pointSize * scaleFactor;
		}
		else
		{
			targetFontSize = 10f * scaleFactor;
		}

		// Example: with point size 12, scale 1 and Large, the size is 15 on QHD and 16 elsewhere.
		// A category without a case keeps the base size.
		switch (fontSize)
		{
			case EPixelPerfectFontSize.Small:
			{
				if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
				{
					targetFontSize *= 0.75f;
				}
				else
				{
					targetFontSize *= 2f / 3f;
				}
				break;
			}
			case EPixelPerfectFontSize.Large:
			{
				if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
				{
					targetFontSize *= 1.25f;
				}
				else
				{
					targetFontSize *= 4f / 3f;
				}
				break;
			}
			case EPixelPerfectFontSize.ExtraLarge:
			{
				if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
				{
					targetFontSize *= 1.5f;
				}
				else
				{
					targetFontSize *= 5f / 3f;
				}
				break;
			}
			case EPixelPerfectFontSize.SuperExtraLarge:
			{
				targetFontSize *= 2f;
				break;
			}
			case EPixelPerfectFontSize.ExtraSmall:
			{
				if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
				{
					targetFontSize *= 0.25f;
				}
				else
				{
					targetFontSize *= 0.25f;
				}
				break;
			}
		}

		// The size is written only on a real change, compared with a float tolerance.
		if (!Mathf.Approximately(currentFontSize, targetFontSize))
		{
			text.fontSize = targetFontSize;
		}
	}
}
