/*
 * Binds the HP bar to the player's avatar. For an owned object that is not the server, it also
 * shows the round-trip ping in milliseconds each time pingUpdateTimer fires, colored by
 * thresholds.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class UI_PlayerHP : MonoBehaviour, IUIPlayerSettable
{
	public UI_HPBar hpBar;

	[Header("Ping")]
	public TextMeshProUGUI pingText;
	public Timer pingUpdateTimer = new Timer(2f);
	public Color lowPingColor = Color.green;
	public Color midPingColor = Color.yellow;
	public Color highPingColor = Color.red;

	private PlayerSpawner playerSpawner;

	private void Update()
	{
		if (playerSpawner && pingUpdateTimer.Update(Time.deltaTime))
		{
			if (playerSpawner.isOwned)
			{
				// On the server the ping text is never updated.
				if (!playerSpawner.isServer)
				{
					// rtt is in seconds. For example, 0.15 gives 150, which uses midPingColor
					// because it is above 100 but not above 200.
					int ping = (int)(NetworkTime.rtt * 1000);
					if (ping > 200)
					{
						pingText.color = highPingColor;
					}
					else if (ping > 100)
					{
						pingText.color = midPingColor;
					}
					else
					{
						pingText.color = lowPingColor;
					}

					pingText.text = ping.ToString();
				}
			}
		}
	}

	public void Connect(GameObject playerObject)
	{
		playerSpawner = playerObject.GetComponent<PlayerSpawner>();

		PlayerAvatar playerAvatar = playerObject.GetComponent<PlayerAvatar>();
		hpBar.SetTarget(playerAvatar);
	}

	public void Disconnect()
	{
		playerSpawner = null;

		hpBar.SetTarget(null);
	}
}
