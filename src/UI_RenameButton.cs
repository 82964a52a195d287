/*
 * Button that renames the local player. A click is refused when more than one player is listed.
 * Otherwise it opens a yes/no input box, with a random-name generator when the pool is not empty,
 * and the player's current name source. On confirmation it plays effects, stores and applies the
 * name, and invokes renameCallback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using FMODUnity;

public class UI_RenameButton : MonoBehaviour
{
    private UI_BratavexButton button;

    public LocalizedString whatyourname = new LocalizedString("UI_CharacterCreation_Confirm");

    public StudioEventEmitter setNameSoundEvent;

    public System.Action<string> renameCallback;

    public LocalizedString notUseInMultiplay = new LocalizedString("SystemMessage_NotUseInMultiplay");
    public List<LocalizedString> randomPlayerNamePool = new List<LocalizedString>();

    private void Awake()
    {
        button = GetComponent<UI_BratavexButton>();
        // The listener is added in Awake, so the button must already carry a UI_BratavexButton.
        button.onClick.AddListener(OnInteraction);
    }

    private void OnInteraction()
    {
        if (PlayerSpawner.MultiplayerList.Count > 1)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(notUseInMultiplay.ToString(), 3.0f);
            return;
        }
        // The player is taken from the camera's observer; with no PlayerAvatar there, the click
        // does nothing.
        var player = GameCamera.Instance.Observer.GetComponent<PlayerAvatar>();
        if (player == null)
        {
            return;
        }

        var element = UIManager.Instance.GetElement<UI_MessageBox_InputYesNo>();
        if (randomPlayerNamePool.Count > 0)
        {
            element.SetRandomGenerator(() => { return randomPlayerNamePool.GetRandom().ToString(); }, true);
        }
        element.Open(whatyourname.ToString(), 
            (name) => 
            {
                // The player count is checked again on confirmation because it can change while
                // the input box is open.
                if (PlayerSpawner.MultiplayerList.Count > 1)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(notUseInMultiplay.ToString(), 3.0f);
                    return;
                }

                Rename(name, player);
            }, null, player.playerNameSource);
    }

    public void Rename(string name, PlayerAvatar playerAvatar)
    {
        if (setNameSoundEvent)
        {
            setNameSoundEvent.Play();
        }
        GameCamera.Instance.glitch.Play(2);
        // The name is written to the current save data under PlayerName before it is applied to
        // the avatar.
        SaveManager.Current.SetString("PlayerName", name);
        playerAvatar.NetworkplayerNameSource = name;
        // SaveManager.Save is only called when isInDungeon is 0. Otherwise the new name stays in
        // the current save data without being saved.
        if(playerAvatar.isInDungeon == 0)
        {
            SaveManager.Save();
        }

        renameCallback?.Invoke(name);
    }
}
