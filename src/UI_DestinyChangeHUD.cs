/*
 * Plays a staged reveal of a destiny change: OnOpened resets the state and sets titleDisplayPhase
 * to 0, and Update then steps through phases 0 to 5. The phases wait for the UI control stack to
 * empty, fire a camera shake and glitch, and fade the canvas in. They then wait, play the sound,
 * fade the context text in, wait again and fade the canvas out before calling Close. OnClosed sets
 * the phase to -1, where Update does nothing.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 運命演出
/// </summary>
public class UI_DestinyChangeHUD : UIBase
{
    [Header("Title")]
    public LocalizedString title = new LocalizedString("UI_DestinyChangeHUD_Title");
    public TextMeshProUGUI titleLabel;
    public float titleTextTime = 1.0f;
    Timer titleTextTimer = new Timer(0.05f);
    /// <summary>
    /// タイトル演出段階
    /// </summary>
    int titleDisplayPhase = -1;
    StringBuilder currentTitleText = new StringBuilder();


    [Header("Context")]
    public TextMeshProUGUI contextLabel;
    float contextAlpha = 0.0f;


    Timer controlWaitTimer = new Timer(0.3f);
    Timer contextWaitTimer = new Timer(1.5f);

    public FMODUnity.StudioEventEmitter destinyChangeEventSound;

    private void Update()
    {
        // Phase -1 matches no branch, so a closed HUD idles; only one phase runs per frame, so
        // each transition takes effect on the following Update.
        if(titleDisplayPhase == 0)
        {
            //UIスタックが空でごく短時間経過したら
            if(UIManager.Instance.CurrentControlStack == null && controlWaitTimer.Update(Time.deltaTime))
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(GameCamera.Instance.targetTracker.CurrentTargetPosition, EShakeCameraType.Impact, new Vector2(0.125f, 0.0f), 0.22f);

                GameCamera.Instance.glitch.Play();

                titleDisplayPhase = 1;
            }
        }
        else if(titleDisplayPhase == 1)
        {
            float alpha = CanvasGroup.alpha;
            // Alpha rises by elapsed seconds, so the fade-in takes about one second; e.g. at 60
            // fps each frame adds about 0.0167.
            alpha += Time.deltaTime;
            if(alpha >= 1.0f)
            {
                alpha = 1.0f;
                titleDisplayPhase = 2;
            }
            CanvasGroup.alpha = alpha;
        }
        else if(titleDisplayPhase == 2)
        {
            // Doubling the delta makes this wait advance at twice the rate of the same
            // contextWaitTimer used in phase 4.
            if(contextWaitTimer.Update(Time.deltaTime * 2.0f))
            {
                titleDisplayPhase = 3;

                if(destinyChangeEventSound)
                {
                    destinyChangeEventSound.Play();
                }
            }
        }
        else if(titleDisplayPhase == 3)
        {
            contextAlpha += Time.deltaTime;
            if(contextAlpha >= 1.0f)
            {
                contextAlpha = 1.0f;
                titleDisplayPhase = 4;
            }
            contextLabel.color = new Color(1.0f, 1.0f, 1.0f, contextAlpha);
        }
        else if(titleDisplayPhase == 4)
        {
            if(contextWaitTimer.Update(Time.deltaTime))
            {
                titleDisplayPhase = 5;
            }
        }
        else if(titleDisplayPhase == 5)
        {
            CanvasGroup.alpha -= Time.deltaTime;
            if(CanvasGroup.alpha <= float.Epsilon)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// 標準Openでは文字が入力値現れてしまうので
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();

        string ___ja = title.ToString();
        // The reveal time is spread over the title's characters; e.g. titleTextTime 1.0 and a
        // 10-character title give 0.1 per character.
        titleTextTimer.time = titleTextTime / ___ja.Length;
        titleTextTimer.SetTimer(999.0f);


        titleDisplayPhase = 0;

        titleLabel.text = title.ToString();
        currentTitleText.Clear();
        contextLabel.text = "???";
        contextAlpha = 0.0f;
        CanvasGroup.alpha = 0.0f;
    }

    public void Open(string destinyContext)
    {
        Open();

        //演出内容
        contextLabel.text = destinyContext;
        contextLabel.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    }

    public override void OnClosed()
    {
        base.OnClosed();

        titleDisplayPhase = -1;
    }
}
