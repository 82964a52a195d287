/*
 * Shows a game-clear screen. OnOpened stops the music, turns on peace mode, freezes the connected
 * player facing down and hides the title and the return button. When delayOpenTimer fires, Update
 * starts a coroutine that shows the player's sprite, then the title after a second, then selects
 * the return button after another second, while the group fades in. GoToNextPlace acts only after
 * that sequence ends, on an active server.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class UI_FakeGameClear : UIBase, IUIPlayerSettable
{
    public CanvasGroup canvasGroup;
    public RectTransform titleLabel;
    public StudioEventEmitter delayOpenSoundEvent;

    public Timer delayOpenTimer = new Timer(1f);
    bool delayOpen = false;

    [Header("Player Image")]
    public Image playerImage;

    [Header("Buttons")]
    public GameObject returnButton;

    /// <summary>
    /// OnOpened clears both fields, so SetNextPlace has to be called after opening for
    /// GoToNextPlace to have a destination.
    /// </summary>
    string floorName = "Desert_RabbitTownUnderground";
    string spawnPointId = "FLOORSTARTING";

    PlayerAvatar playerAvatar;

    bool isEnd;
    
    public void Connect(GameObject playerObject)
    {
        this.playerAvatar = playerObject.GetComponent<PlayerAvatar>();
    }


    public void Disconnect()
    {
        this.playerAvatar = null;
    }

    public override void OnOpened()
    {
        base.OnOpened();
        SoundManager.Instance.StopBGM();
        CombatManager.Instance.PeaceMode = true;

        playerAvatar.CanMove = false;
        // Aiming at a point five units below the player makes it face down during the screen.
        playerAvatar.Aim(playerAvatar.transform.position + Vector3.down * 5);

        canvasGroup.alpha = 0;
        delayOpen = false;
        delayOpenTimer.SetTimer(0f);
        // Nothing is selected by default until the coroutine enables and selects the return
        // button.
        defaultSelectable = null;

        returnButton.gameObject.SetActive(false);
        titleLabel.gameObject.SetActive(false);

        playerImage.gameObject.SetActive(true);

        floorName = null;
        spawnPointId = null;
        isEnd = false;
    }

    public void SetNextPlace(string floorName, string spawnPointId)
    {
        this.floorName = floorName;
        this.spawnPointId = spawnPointId;
    }

    public override void OnClosed()
    {
        base.OnClosed();
        CombatManager.Instance.PeaceMode = false;

        playerAvatar.CanMove = true;
    }

    private void Update()
    {
        if (!delayOpen)
        {
            if (delayOpenTimer.Update(Time.deltaTime))
            {
                StartCoroutine(GameClearCoroutine());
                if (delayOpenSoundEvent)
                {
                    delayOpenSoundEvent.Play();
                }

                // Setting this after the coroutine starts makes it start only once; later frames
                // fade alpha in at one unit per second, capped at 1.
                delayOpen = true;
            }
        }
        else
        {
            canvasGroup.alpha += Time.deltaTime;
            if (canvasGroup.alpha >= 1)
            {
                canvasGroup.alpha = 1;
            }
        }
    }

    private System.Collections.IEnumerator GameClearCoroutine()
    {
        playerImage.sprite = playerAvatar.TopdownActor.bodyRenderer.sprite;
        // The image is sized to twice the preferred width and height it reports for the new
        // sprite.
        playerImage.rectTransform.sizeDelta = new Vector2(playerImage.preferredWidth, playerImage.preferredHeight) * 2;
        yield return new WaitForSeconds(1f);

        titleLabel.gameObject.SetActive(true);

        yield return new WaitForSeconds(1f);

        returnButton.gameObject.SetActive(true);
        defaultSelectable = returnButton;
        DoControlSelection(returnButton);

        // This unlocks GoToNextPlace.
        isEnd = true;
    }

    public void GoToNextPlace()
    {
        if (!isEnd) return;

        if (!NetworkServer.active)
        {
            return;
        }


        if (playerAvatar)
        {
            var room = DungeonManager.Instance.FindFloorByName(floorName);
            if (room != null)
            {
                // Moves the player to the named floor's guid and spawn point. A floor that can't
                // be found only logs an error.
                DungeonManager.Instance.MoveFloor(playerAvatar, room.guid, spawnPointId, 0, true, true, false, false);
            }
            else
            {
                Debug.LogError($"{floorName} : 장소 찾을 수 없음");
            }
        }
    }
}
