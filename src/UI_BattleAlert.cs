using TMPro;
using UnityEngine;

/// <summary>
/// Alert shown when enemies ambush the players (a battle starts around them); it closes itself
/// after showTime seconds.
/// </summary>
public class UI_BattleAlert : UIBase
{
    public TextMeshProUGUI alertText;
    public LocalizedString ambushMessage = new LocalizedString("UI_BattleAlert_Ambush");

    public float showTime = 2f;
    private float remainingTime;

    public void AmbushAlert()
    {
        if (alertText)
            alertText.text = ambushMessage.ToString();

        remainingTime = showTime;
        Open();
    }

    private void Update()
    {
        remainingTime -= Time.deltaTime;

        if (remainingTime <= 0f)
            Close();
    }
}
