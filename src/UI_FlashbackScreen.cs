/*
 * Plays a sequence of flashback image prefabs one at a time in a slot with a frame, driven by a
 * state machine in Update with one reused timer. Open creates the first image, fits the frame to
 * it, starts a black screen flash and enters FlashWait for flashTime. Each image then waits
 * waitTimer, and its slot fades out over fadeOutDuration; the next image fades in over
 * fadeInDuration. After the last image the frame is hidden, the whole panel fades out and the
 * screen closes. OnClosed resets the state and destroys the current image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_FlashbackScreen : UIBase
{
    [Header("Timing")]
    public float flashTime = 1f;
    /// <summary>
    /// Seconds each image stays fully visible before its slot starts fading out.
    /// </summary>
    public float waitTimer = 2f; 
    /// <summary>
    /// The array Open overwrites these two durations when given non-negative values, so the new
    /// values also apply to later openings.
    /// </summary>
    public float fadeOutDuration = 1f;
    public float fadeInDuration = 1f;

    [Header("References")]
    public RectTransform slot;
    public CanvasGroup slotCanvasGroup;
    public Image frameImage;

    /// <summary>
    /// Set by Open and cleared by OnClosed. currentImageIndex points into this array and advances
    /// only in SlotFadeOut.
    /// </summary>
    private GameObject[] flashbackImagePrefabs;
    private int currentImageIndex = 0;
    private GameObject currentFlashbackImage;

    /// <summary>
    /// Every state shares this timer. Each transition sets its duration through time and restarts
    /// it with SetTimer(0), and its Ratio drives the fades.
    /// </summary>
    private Timer stateTimer = new Timer(1f);
    private EFlashbackState currentState;
    /// <summary>
    /// Starting alphas for the slot and panel fades; within this class they are only ever set to 1.
    /// </summary>
    private float slotBaseAlpha = 1f;
    private float uiBaseAlpha = 1f;

    private void Update()
    {
        // None means idle, so nothing advances before Open or after OnClosed.
        if (currentState == EFlashbackState.None) return;

        float deltaTime = Time.deltaTime;

        switch (currentState)
        {
            case EFlashbackState.FlashWait:
                // FlashWait spans the flash started by Open; once it elapses, the first image is
                // held for waitTimer.
                if (stateTimer.Update(deltaTime))
                {
                    stateTimer.time = waitTimer;
                    stateTimer.SetTimer(0f);
                    currentState = EFlashbackState.WaitTimer;
                }
                break;

            case EFlashbackState.WaitTimer:
                if (stateTimer.Update(deltaTime))
                {
                    stateTimer.time = fadeOutDuration;
                    stateTimer.SetTimer(0f);
                    currentState = EFlashbackState.SlotFadeOut;
                }
                break;

            case EFlashbackState.SlotFadeOut:
                if (stateTimer.Update(deltaTime))
                {
                    if (slotCanvasGroup != null)
                    {
                        slotCanvasGroup.alpha = 0f;
                    }

                    // The index advances before the bounds check. With one image it goes from 0 to
                    // 1, fails the check and moves to UIFadeOut; with three images, indexes 1 and
                    // 2 each fade in before that.
                    currentImageIndex++;
                    if (flashbackImagePrefabs != null && currentImageIndex < flashbackImagePrefabs.Length)
                    {
                        if (currentFlashbackImage != null)
                        {
                            UnityEngine.Object.Destroy(currentFlashbackImage);
                            currentFlashbackImage = null;
                        }

                        // A null entry leaves the slot empty for that step, but the sequence still
                        // fades in and waits.
                        if (flashbackImagePrefabs[currentImageIndex] != null)
                        {
                            currentFlashbackImage = UnityEngine.Object.Instantiate(flashbackImagePrefabs[currentImageIndex], slot);
                            // Reparenting with false keeps the prefab's local position, rotation
                            // and scale relative to the slot.
                            currentFlashbackImage.transform.SetParent(slot, false);

                            if (frameImage != null)
                            {
                                RectTransform imageRectTransform = currentFlashbackImage.GetComponent<RectTransform>();
                                if (imageRectTransform != null)
                                {
                                    RectTransform frameRectTransform = frameImage.GetComponent<RectTransform>();
                                    if (frameRectTransform != null)
                                    {
                                        // The frame takes the size of each new image.
                                        frameRectTransform.sizeDelta = imageRectTransform.sizeDelta;
                                    }
                                }
                            }
                        }

                        stateTimer.time = fadeInDuration;
                        stateTimer.SetTimer(0f);
                        currentState = EFlashbackState.SlotFadeIn;
                    }
                    else
                    {
                        if (currentFlashbackImage != null)
                        {
                            UnityEngine.Object.Destroy(currentFlashbackImage);
                            currentFlashbackImage = null;
                        }

                        // The frame disappears at once, while the panel then fades over another
                        // fadeOutDuration.
                        if (frameImage != null)
                        {
                            Color frameColor = frameImage.color;
                            frameColor.a = 0f;
                            frameImage.color = frameColor;
                        }

                        stateTimer.time = fadeOutDuration;
                        stateTimer.SetTimer(0f);
                        currentState = EFlashbackState.UIFadeOut;
                    }
                }
                else
                {
                    if (slotCanvasGroup != null)
                    {
                        // Alpha is Lerp(slotBaseAlpha, 0, Ratio), so with the base at 1 a Ratio of
                        // 0.25 gives 0.75.
                        slotCanvasGroup.alpha = Mathf.Lerp(slotBaseAlpha, 0f, stateTimer.Ratio);
                    }
                }
                break;

            case EFlashbackState.SlotFadeIn:
                if (stateTimer.Update(deltaTime))
                {
                    if (slotCanvasGroup != null)
                    {
                        // After the fade-in the slot is forced to full alpha, and the cycle
                        // returns to WaitTimer for the new image.
                        slotCanvasGroup.alpha = 1f;
                        slotBaseAlpha = 1f;
                    }

                    stateTimer.time = waitTimer;
                    stateTimer.SetTimer(0f);
                    currentState = EFlashbackState.WaitTimer;
                }
                else
                {
                    if (slotCanvasGroup != null)
                    {
                        slotCanvasGroup.alpha = Mathf.Lerp(0f, 1f, stateTimer.Ratio);
                    }
                }
                break;

            case EFlashbackState.UIFadeOut:
                if (stateTimer.Update(deltaTime))
                {
                    // CanvasGroup is the inherited group of the whole panel, separate from
                    // slotCanvasGroup.
                    if (CanvasGroup != null)
                    {
                        CanvasGroup.alpha = 0f;
                    }

                    // Once the panel reaches zero alpha, the screen closes itself.
                    Close();
                }
                else
                {
                    if (CanvasGroup != null)
                    {
                        CanvasGroup.alpha = Mathf.Lerp(uiBaseAlpha, 0f, stateTimer.Ratio);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// A null or empty array returns without opening. Negative durations, the defaults, keep the
    /// current fade durations.
    /// </summary>
    public void Open(GameObject[] flashbackImagePrefabs, float fadeOutDuration = -1, float fadeInDuration = -1)
    {
        if (flashbackImagePrefabs == null || flashbackImagePrefabs.Length == 0)
        {
            return;
        }

        Open();

        if (fadeOutDuration >= 0f)
            this.fadeOutDuration = fadeOutDuration;
        if (fadeInDuration >= 0f)
            this.fadeInDuration = fadeInDuration;

        this.flashbackImagePrefabs = flashbackImagePrefabs;
        currentImageIndex = 0;

        // Destroys any image left from an earlier run before the first one is created.
        if (currentFlashbackImage != null)
        {
            UnityEngine.Object.Destroy(currentFlashbackImage);
        }

        if (flashbackImagePrefabs[0] != null)
        {
            currentFlashbackImage = UnityEngine.Object.Instantiate(flashbackImagePrefabs[0], slot);
            currentFlashbackImage.transform.SetParent(slot, false);
        }

        if (slotCanvasGroup != null)
        {
            slotCanvasGroup.alpha = 1f;
            slotBaseAlpha = 1f;
        }

        if (currentFlashbackImage != null && frameImage != null)
        {
            RectTransform imageRectTransform = currentFlashbackImage.GetComponent<RectTransform>();
            if (imageRectTransform != null)
            {
                RectTransform frameRectTransform = frameImage.GetComponent<RectTransform>();
                if (frameRectTransform != null)
                {
                    frameRectTransform.sizeDelta = imageRectTransform.sizeDelta;
                }
            }

            // The frame is made opaque only when the first image exists and a frame is assigned;
            // otherwise its alpha stays as it was.
            Color frameColor = frameImage.color;
            frameColor.a = 1f;
            frameImage.color = frameColor;
        }

        if (UIManager.Instance != null)
        {
            UI_FlashScreen flashScreen = UIManager.Instance.GetElement<UI_FlashScreen>();
            if (flashScreen != null)
            {
                // A full-alpha black flash of flashTime with the SCALED time type, the same length
                // as the FlashWait period set below.
                flashScreen.Flash(new Color(0f, 0f, 0f, 1f), flashTime, EFlashScreenTImeType.SCALED);
            }
        }

        if (CanvasGroup != null)
        {
            CanvasGroup.alpha = 1f;
            uiBaseAlpha = 1f;
        }

        // Because the first timer period equals flashTime, the first image's hold starts once the
        // flash duration has passed.
        stateTimer.time = flashTime;
        stateTimer.SetTimer(0f);
        currentState = EFlashbackState.FlashWait;
    }

    /// <summary>
    /// Wraps one prefab in an array and keeps the current fade durations.
    /// </summary>
    public void Open(GameObject flashbackImagePrefab)
    {
        if (flashbackImagePrefab == null)
        {
            return;
        }

        Open(new GameObject[] { flashbackImagePrefab }, -1, -1);
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // Going back to None stops Update from advancing, so the next Open starts from FlashWait.
        currentState = EFlashbackState.None;
        flashbackImagePrefabs = null;
        currentImageIndex = 0;

        if (currentFlashbackImage != null)
        {
            UnityEngine.Object.Destroy(currentFlashbackImage);
            currentFlashbackImage = null;
        }

        if (slotCanvasGroup != null)
        {
            slotCanvasGroup.alpha = 0f;
        }

        if (frameImage != null)
        {
            Color frameColor = frameImage.color;
            frameColor.a = 0f;
            frameImage.color = frameColor;
        }

        if (CanvasGroup != null)
        {
            CanvasGroup.alpha = 0f;
        }
    }
}
