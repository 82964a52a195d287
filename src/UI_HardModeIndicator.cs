/*
 * Shows the hard-mode points badge while the player is in a dungeon. Each floor entry schedules
 * CheckHUDMapVisible after a short delay. That method places the indicator under the bottom or top
 * anchor depending on whether the HUD map is visible, and activates it only when the current
 * points are above zero. Update fades the canvas in or out based on the player, the Hide flag, the
 * indicator's active state and isInDungeon.
 */
using TMPro;
using UnityEngine;

public class UI_HardModeIndicator : UIBase, IUIPlayerSettable
{
  public float hudmapVisibleCheckDelay = 0.25f;

  public CanvasGroup canvasGroup;
  public RectTransform indicator;
  public RectTransform position_top;
  public RectTransform position_bottom;
  public TextMeshProUGUI stageText;
  private PlayerAvatar player;
  private bool hide;
  private float visibleAlpha;
  public void Connect(GameObject playerObject)
  {
    player = playerObject.GetComponent<PlayerAvatar>();
    player.OnEnteredFloorClientside += HandleFloorEntered;
  }

  public void Disconnect()
  {
    player.OnEnteredFloorClientside -= HandleFloorEntered;
    // The check delayed for the player's last floor is dropped with the player (the dungeon may go with it).
    CancelInvoke("CheckHUDMapVisible");
    player = null;
    hide = false;
  }

  private void HandleFloorEntered(string floor)
  {
    // Invoke looks the method up by name, so renaming CheckHUDMapVisible means changing this
    // string and the one in Disconnect.
    Invoke("CheckHUDMapVisible", hudmapVisibleCheckDelay);
  }

  public void Hide(bool value)                                                //  일부 UI  동작시 하드모드 UI 숨기기
  {
    hide = value;
  }

  private void Update()
  {
    // With no player the badge is hidden at once rather than faded.
    if (player == null)
    {
      canvasGroup.alpha = 0;
      return;
    }
    else if (!hide
      && indicator.gameObject.activeSelf
      && player.isInDungeon != 0)
    {
      visibleAlpha += Time.deltaTime * 2.5f;
      if (visibleAlpha > 1)
      {
        visibleAlpha = 1;
      }
    }
    else
    {
      // Hiding runs twice as fast as showing: a full fade takes 0.2 s out against 0.4 s in.
      visibleAlpha -= Time.deltaTime * 5;
      if (visibleAlpha < 0)
      {
        visibleAlpha = 0;
      }
    }


    canvasGroup.alpha = visibleAlpha;
  }

  private void CheckHUDMapVisible()
  {
    if (UIManager.Instance.GetElement<UI_HUDMapViewer>().IsVisible)
    {
      indicator.SetParent(position_bottom);
      indicator.anchoredPosition = Vector2.zero;
    }
    else
    {
      indicator.SetParent(position_top);
      indicator.anchoredPosition = Vector2.zero;
    }
    var calculatedShard = DungeonManager.Instance.CalculateCurrentHardModePoints();
    if (calculatedShard > 0)
    {
      indicator.gameObject.SetActive(true);
      stageText.text = calculatedShard.ToString();
    }
    else
    {
      indicator.gameObject.SetActive(false);
      stageText.text = "";
    }
  }
}
