/*
 * Shows a hard-battle warning after the player enters a floor. The floor event starts a coroutine
 * that waits for that floor's generator to finish, waits one more second, and opens the panel with
 * the hard-battle text. OnOpened resets to hidden phase -1. Update stays there while another UI
 * control stack is active, then waits the fade-in timer, plays the sound and camera glitch, fades
 * in, holds, fades out and closes.
 */
using System.Collections;
using FMODUnity;
using TMPro;
using UnityEngine;

public class UI_HardBattleWarningHUD : UIBase, IUIPlayerSettable
{
  public TextMeshProUGUI text;
  public StudioEventEmitter fadeInSound;

  int alphaPhase;                     //  -1: closed, 0 : fade in, 1 : now opened, 2 : fade out
  float alpha;

  PlayerAvatar player;

  public Timer fadeInWaitTimer = new Timer(1.5f);
  public Timer fadeOutWaitTimer = new Timer(2);
  private void Update()
  {
    if (alphaPhase == -1)
    {
      // The fade-in timer only advances while UIManager has no current control stack, so the
      // warning waits for other menus to close.
      if (UIManager.Instance.CurrentControlStack != null)
      {
        return;
      }

      if (fadeInWaitTimer.Update(Time.deltaTime))
      {
        alphaPhase = 0;

        if (fadeInSound)
        {
          fadeInSound.Play();
        }

        GameCamera.Instance.glitch.Play(2);
      }
    }

    if (alphaPhase == 0)
    {
      alpha += Time.deltaTime * 1.5f;
      if (alpha >= 1)
      {
        alpha = 1;

        alphaPhase = 1;
      }
    }
    else if (alphaPhase == 1)
    {
      if (fadeOutWaitTimer.Update(Time.deltaTime))
      {
        alphaPhase = 2;
      }
    }
    else if (alphaPhase == 2)
    {
      // Fading out at 0.5 per second takes 2 s, against about 0.67 s to fade in at 1.5 per second.
      alpha -= Time.deltaTime * 0.5f;
      if (alpha <= 0)
      {
        alpha = 0;

        alphaPhase = 3;
        Close();
      }
    }

    CanvasGroup.alpha = alpha;
  }

  public void Open(string str)
  {
    text.text = str;

    Open();
  }

  public override void OnOpened()
  {
    base.OnOpened();

    alpha = 0;
    CanvasGroup.alpha = 0;

    alphaPhase = -1;
  }

  public void Connect(GameObject playerObject)
  {
    player = playerObject.GetComponent<PlayerAvatar>();

    player.OnEnteredFloorClientside += HandleFloorEntered;
  }

  public void Disconnect()
  {
    player.OnEnteredFloorClientside -= HandleFloorEntered;
    player = null;
  }

  void HandleFloorEntered(string floor)
  {
    // The coroutine is started on UIManager, so it runs whatever this panel's own active state is.
    UIManager.Instance.StartCoroutine(UpdateFloorDataCoroutine(floor));
  }

  IEnumerator UpdateFloorDataCoroutine(string floor)
  {
    FloorGenerator generator = null;

    // Skips one frame before polling. The loop then re-scans every frame until a generator with
    // the matching guid reports GenerateSuccess.
    yield return null;

    while (true)
    {
      foreach (var item in FloorGenerator.FloorGenerators)
      {
        if (item && item.guid == floor)
        {
          generator = item;
          break;
        }
      }

      if (generator && generator.GenerateSuccess)
      {
        break;
      }
      yield return null;
    }

    yield return new WaitForSeconds(1);

    var collection = CombatManager.Instance.FindHardBattleData(generator.currentHardBattleMode);
    if (collection != null)
    {
      Open(collection.text.ToString());
    }
  }
}
