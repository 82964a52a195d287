/*
 * Ends chapter one on confirmation. Only an instance whose camera observer is the server can
 * interact, and only until the dialog is accepted. Accepting sets the Chapter1Clear destiny switch
 * and applies 10000 fall damage to every connected player avatar.
 */
using UnityEngine;

public class KillPlayer : MonoBehaviour
{
	public LocalizedString messageString = new LocalizedString();

	private bool canUse;

	private bool use;

	private Interactable interactable;

	private void Awake()
	{
		interactable = GetComponent<Interactable>();
		interactable.OnInteraction += GameClear;
		interactable.CheckInteractable += Interactable_CheckInteractable;
	}

	private void Start()
	{
		// Only the server side may use this, since the callback walks the server's connection
		// list.
		if (GameCamera.Instance.Observer.isServer)
		{
			canUse = true;
		}
	}

	private bool Interactable_CheckInteractable()
	{
		return canUse && !use;
	}

	private void OnDestroy()
	{
		interactable.OnInteraction -= GameClear;
	}

	private void GameClear(GameObject actor)
	{
		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(messageString.ToString(), delegate
		{
			// Set only inside the Yes callback, so declining the dialog leaves it usable.
			use = true;
			SwitchManager.SetDestinySwitch("Chapter1Clear");
			foreach (Mirror.NetworkConnectionToClient value in Mirror.NetworkServer.connections.Values)
			{
				// Connections without a player identity are skipped.
				if ((bool)value.identity)
				{
					value.identity.GetComponent<PlayerAvatar>().ApplyDamage(DamageInstance.GetDamage(null, null, default(Vector3), 4294967295L, 10000f, EDamageType.Fall, EDamageFromType.None, default(Vector2)));
				}
			}
		});
	}
}
