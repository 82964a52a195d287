/*
 * Plays a timed event-clear banner. Open sets the event name, resets the stamp animator and starts
 * fully transparent. Update then steps openPhase forward from 0 to 3: fade in at two units per
 * second, wait on the timer, raise the stamp flag, wait again, then fade out and close itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_GrasslandTownEventClearHUD : UIBase
{
  private int openPhase;

  public TextMeshProUGUI eventNameText;
  public bool clearStampActive;
  public float clearStampScale;
  public Animator2D_UI eventClearStampAnimator;

  Timer openWaitTimer = new Timer(2);
  private void Update()
  {
    if (clearStampActive)
    {
      // The stamp scale grows five units per second and is capped at 1, so starting from 0 it
      // reaches full size in 0.2 s.
      clearStampScale += Time.deltaTime * 5;
      if (clearStampScale >= 1)
      {
        clearStampScale = 1;
      }
    }

    if (openPhase == 0)
    {
      CanvasGroup.alpha += Time.deltaTime * 2;
      if (CanvasGroup.alpha >= 1)
      {
        CanvasGroup.alpha = 1;
        openPhase = 1;
      }
    }
    else if (openPhase == 1)
    {
      if (openWaitTimer.Update(Time.deltaTime))
      {
        openPhase = 2;

        clearStampActive = true;
      }
    }
    else if (openPhase == 2)
    {
      if (openWaitTimer.Update(Time.deltaTime))
      {
        openPhase = 3;
      }
    }
    else if (openPhase == 3)
    {
      CanvasGroup.alpha -= Time.deltaTime * 2;
      if (CanvasGroup.alpha <= 0)
      {
        CanvasGroup.alpha = 0;

        Close();
      }
    }
  }

  public void Open(string eventName)
  {
    Open();
    CanvasGroup.alpha = 0;

    eventNameText.text = eventName;
    eventClearStampAnimator.SetEntryState();

    openPhase = 0;
  }
}
