/*
 * Fills one row of the in-dungeon member list with a player's name, avatar and host mark, and
 * handles its buttons. SetUser must run before ShowPlayerInfo or KickUser, which use the stored
 * spawner. Kicking works only on the server and asks for confirmation first.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MultiplayerInDungeonUserIcon : MonoBehaviour
{
    public UIBase parentPanel;
    public TextMeshProUGUI nameText;
    public RawImage avatarImage;
    public GameObject hostImage;
    public GameObject kickButton;
    public GameObject showPlayerInfoButton;

    private PlayerSpawner spawner;
    public LocalizedString kickSureMessage = new LocalizedString("UI_Multiplayer_KickSure");

    public void SetUser(UIBase parentPanel, PlayerSpawner spawner, Texture2D avatar, bool isHost, bool isMe)
    {
        this.parentPanel = parentPanel;
        this.spawner = spawner;

        nameText.text = spawner.PlayerAvatar.Name;
        // A null avatar leaves whatever texture the image already shows.
        if (avatar != null)
            avatarImage.texture = avatar;
        
        // Only the server sees a kick button, and never on its own row.
        kickButton.SetActive(NetworkServer.active && !isMe);
        hostImage.SetActive(isHost);
        showPlayerInfoButton.SetActive(!isMe);
    }

    public void ShowPlayerInfo()
    {
        if (spawner && spawner.PlayerAvatar)
        {
            // The list panel closes before the other player's character panel opens.
            if (parentPanel)
                parentPanel.Close();
            UIManager.Instance.GetElement<UI_OtherCharacterPanel>().Open(spawner.PlayerAvatar);
        }
    }

    public void KickUser()
    {
        if (NetworkServer.active)
        {
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(
                Loc.Convert(kickSureMessage.ToString(), "USERNAME", spawner.PlayerAvatar.Name, true), () =>
                {
                    // The connection is looked up when the player confirms, so a player who
                    // already left is skipped.
                    if (NetworkServer.connections.TryGetValue(spawner.connectionToClient.connectionId,
                            out NetworkConnectionToClient conn))
                    {
                        conn.Disconnect();
                    }
                }, null, false);
        }
    }
}
