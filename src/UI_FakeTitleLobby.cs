using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class UI_FakeTitleLobby : UIBase
{
    public LocalizedString confirm = new(""); // "확인"
    public List<LocalizedString> randomPlayerNamePool = new();
    public StudioEventEmitter gameStartSoundEvent;

    public string discordURL = "https://discord.gg/YOUR_INVITE_CODE";
    public string wishlistURL = "https://store.steampowered.com/app/YOUR_APP_ID/";

    public void StartGame()
    {
        LocalizedString playerName = null;
        if (randomPlayerNamePool.Count > 0)
        {
            playerName = randomPlayerNamePool.GetRandom();
        }

        string playerNameStr = "";
        if (playerName != null)
        {
            playerNameStr = playerName.ToString();
        }
        UI_MessageBox_InputYesNo messageBox = UIManager.Instance.GetElement<UI_MessageBox_InputYesNo>();
        if (randomPlayerNamePool.Count > 0)
        {
            messageBox.SetRandomGenerator(() => randomPlayerNamePool.GetRandom().ToString(), true);
        }
        messageBox.Open(confirm.ToString(), HandlePlayerNameConfirmed, null, playerNameStr, "", false, 14);
    }

    private void HandlePlayerNameConfirmed(string name)
    {
        if (gameStartSoundEvent)
        {
            gameStartSoundEvent.Play();
        }

        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, 0.2f), 1);

        SaveManager.Current.SetString("PlayerName", name);
        GameCamera.Instance.Observer.GetComponent<PlayerAvatar>().NetworkplayerNameSource = name;

        Close();
    }

    public void OpenOptionPanel()
    {
        UIManager.Instance.GetElement<UI_OptionsPanel>().Open();
    }

    public void QuitGame()
    {
        Debug.Log("게임 종료");
#if UNITY_EDITOR
        UnityEditor.EditorApplication.ExitPlaymode();
#else
        Application.Quit();
#endif
    }

    public void OpenDiscordPage()
    {
        Application.OpenURL(discordURL);
    }

    public void OpenSteamWishlistPage()
    {
        if (HeathenEngineering.SteamworksIntegration.API.App.Initialized)
        {
            HeathenEngineering.SteamworksIntegration.API.Overlay.Client.ActivateWebPage(wishlistURL);
        }
        else
        {
            Application.OpenURL(wishlistURL);
        }
    }
}
