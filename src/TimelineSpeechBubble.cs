/*
 * Shows a speaker name and a spoken line, then destroys its own object once destroyTimer reports
 * done. It counts unscaled time, so a zero timeScale does not hold the bubble on screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimelineSpeechBubble : MonoBehaviour
{
	public Timer destroyTimer = new Timer(2.5f);

	public TextMeshProUGUI nameText;

	public TextMeshProUGUI talkingText;

	private void Update()
	{
		if (destroyTimer.Update(Time.unscaledDeltaTime))
		{
			Object.Destroy(gameObject);
		}
	}

	public void SetText(string name, string talking)
	{
		nameText.text = name;
		talkingText.text = talking;
		destroyTimer.SetTimer(0f);
	}
}
