/*
 * Spawns a speech bubble under speechBubbleParent that shows the name and line found at the same
 * index in the two localized arrays.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class TimelineEvent : MonoBehaviour
{
	public LocalizedString[] speechBubbleName = new LocalizedString[0];

	public LocalizedString[] speechBubbleTexts = new LocalizedString[0];

	public RectTransform speechBubbleParent;

	public TimelineSpeechBubble speechBubblePrefab;

	/// <summary>
	/// idx must be valid in both arrays, or the indexer throws after the bubble has already been
	/// instantiated.
	/// </summary>
	public void CreateSpeechBubble(int idx)
	{
		TimelineSpeechBubble val = Object.Instantiate<TimelineSpeechBubble>(speechBubblePrefab, speechBubbleParent);
		val.SetText(speechBubbleName[idx].ToString(), speechBubbleTexts[idx].ToString());
	}
}
