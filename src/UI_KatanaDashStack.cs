/*
 * Shows a positive dash stack count as text and leaves the text empty otherwise.
 */
using UnityEngine;
using TMPro;

public class UI_KatanaDashStack : MonoBehaviour
{
	public TextMeshProUGUI stackText;

	public void SetStackCount(int count)
	{
		if (count > 0)
		{
			stackText.text = count.ToString();
		}
		else
		{
			stackText.text = "";
		}
	}
}
