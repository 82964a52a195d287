/*
 * One party member's status row. After SetSpawner, Update redraws the HP, shield and MP fills
 * every frame. Whenever pingUpdateTimer.Update returns true, it also refreshes the colored ping
 * text and the cursor sprite picked by the spawner's player index. SetSteamProfile builds the
 * display name, and ShowPlayerInfo opens the other-character panel for this player.
 */
using HeathenEngineering.SteamworksIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MultiplayerHPBar : MonoBehaviour
{

    public TextMeshProUGUI playerNameText;
    public Image hpBar;
    public Image shieldBar;
    public Image mpBar;
    public Image reservedMpBar;
    public ulong userSteamId = ulong.MaxValue;
    public RawImage faceChip;
    public UserData userData;

    [Header("Ping")]
    public TextMeshProUGUI pingText;
    public Timer pingUpdateTimer = new Timer(2);
    public Color lowPingColor = Color.green;
    public Color midPingColor = Color.yellow;
    public Color highPingColor = Color.red;

    PlayerAvatar player;
    PlayerSpawner spawner;

    public Image cursorImage;
    public Sprite emptyImageSprite;
    [Header("Cursor")]
    public Sprite[] multiCursorByIdx = new Sprite[] { };

    /// <summary>
    /// -1 means no cursor is assigned, so a spawner whose index is not -1 sets the sprite on the
    /// first tick.
    /// </summary>
    int imageIdx = -1;

    private void Update()
    {
        if(player)
        {
            //실드가 있으면 항상 오른쪽에 붙어서 표시합니다
            //처음 초기화는 아바타가 미리 초기화 된 상황이 아니므로
            //업데이트에서 실드값이 변화되었는지 파악하여
            //계속 값을 갱신해줍니다
            //1. Max Hp + Shiled = 전체길이
            //2. Hp 할당
            //3. Sheild 할당
            //4. 기타 (Mp바 등등 최대치가 동일하면 Sheild 없이 표시가능)

            float frontLine = player.MaxHp + player.Shield;
            // For example, MaxHp 100 with Shield 25 gives frontLine 125. At hp 100 the HP fill is
            // 0.8 and the shield fill is 0.2, which keeps the shield after the HP.
            hpBar.fillAmount = player.hp / frontLine;
            shieldBar.fillAmount = player.Shield / frontLine;

            //마찬가지로 MP바도 reservedMp 값을 우측고정해서 표시합니다
            mpBar.fillAmount = (float)player.mp / player.MaxMp;
            reservedMpBar.fillAmount = (float)player.reservedMp / player.MaxMp;
        }

        if (pingUpdateTimer.Update(Time.deltaTime))
        {
            if (spawner && spawner.connectionToClient != null)
            {
                // Round-trip time is converted from seconds to whole milliseconds by truncation.
                // Above 200 is high, 101–200 is mid, and the rest is low; for example, rtt 0.15
                // gives "150" in the mid color.
                int pingByMs = (int)(spawner.connectionToClient.rtt * 1000);

                if (pingByMs > 200)
                {
                    pingText.color = highPingColor;
                }
                else if (pingByMs > 100)
                {
                    pingText.color = midPingColor;
                }
                else
                {
                    pingText.color = lowPingColor;
                }

                pingText.text = pingByMs.ToString();
            }
            else
            {
                pingText.text = "";
            }

            if (spawner)
            {
                // The sprite changes only when the index changes. Losing the spawner resets the
                // index to -1 and shows the empty sprite.
                if (imageIdx != spawner.currentPlayerIdx)
                {
                    imageIdx = spawner.currentPlayerIdx;
                    cursorImage.sprite = multiCursorByIdx.SafeRandomAccess(imageIdx);
                }
            }
            else
            {
                imageIdx = -1;
                cursorImage.sprite = emptyImageSprite;
            }
        }
    }

    public void SetSpawner(PlayerSpawner spawner)
    {
        this.spawner = spawner;
        // SetSteamProfile reads player.playerNameSource, so this must run first.
        this.player = spawner.GetComponent<PlayerAvatar>();
    }

    public void SetSteamProfile(string nickname, Texture2D face)
    {
        string playerName;
        if (!string.IsNullOrEmpty(nickname))
        {
            // A non-empty nickname is appended inside localized parentheses after the name source;
            // otherwise the name source alone is used.
            playerName = player.playerNameSource + Loc._("#ParenthesisOpen") + nickname + Loc._("#ParenthesisClose");
        }
        else
        {
            playerName = player.playerNameSource;
        }

        playerNameText.text = playerName;
        // The label is widened to its preferred width and keeps its height.
        playerNameText.rectTransform.sizeDelta = new Vector2(playerNameText.preferredWidth, playerNameText.rectTransform.sizeDelta.y);

        // A null face leaves the previous texture in place.
        if (face)
        {
            faceChip.texture = face;
        }
    }

    public void ShowPlayerInfo()
    {
        if (player)
        {
            UIManager.Instance.GetElement<UI_OtherCharacterPanel>().Open(player);
        }
    }
}
