/*
 * Minimal name-and-avatar row. SetNickname writes the nickname and widens the label to its
 * preferred width while keeping its height. SetAvatar replaces the face texture only when a
 * texture is given, so null keeps the previous one.
 */
using HeathenEngineering.SteamworksIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MultiplayerHPBar_Steam : MonoBehaviour
{
    public TextMeshProUGUI playerNameText;
    public RawImage faceChip;

    public void SetNickname(string nickname)
    {
        playerNameText.text = nickname;
        playerNameText.rectTransform.sizeDelta = new Vector2(playerNameText.preferredWidth, playerNameText.rectTransform.sizeDelta.y);
    }
    public void SetAvatar(Texture2D avatar)
    {
        if(avatar)
        {
            faceChip.texture = avatar;
        }
    }
}
