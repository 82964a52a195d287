/*
 * Runs a standalone speech bubble that is instantiated and destroyed rather than pooled.
 * Initialize sets the text, size, timers and pointer flag; Start applies the pointer and typing
 * speed and plays a spawn sound. Update ends speech and destroys the object after the optional
 * lifetime. LateUpdate follows the speaker and, when alwaysInCamera is set, clamps the bubble
 * inside the orthographic view, hiding the pointer while it is clamped.
 */
using System;
using Febucci.UI.Core;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SpeechBubble_NonPool : MonoBehaviour
{
    public RectTransform talkboxRoot;

    public RectTransform wrapper;

    public float maxWidth = 200f;

    public float margin_X = 0.5f;

    public float margin_Y = 0.25f;

    public TextMeshProUGUI nameText;

    public TextMeshProUGUI talkingText;

    public Transform point;

    public Transform speaker;

    public StudioEventEmitter spawnSound;

    public StudioEventEmitter speechSound;

    [Header("Despawn Guide")]
    public RectTransform despawnGuide;

    private TopdownActorRenderingMetadata topdownActor;

    private Timer sayingTimer = new Timer(0.03f);

    private Timer waitForSayingTimer = new Timer(0.1f, autoSetActive: false, autoRevertRatio: false);

    private readonly Timer disableTimer = new Timer();

    private bool useCustomSpeechSound;

    private StudioEventEmitter customSpeechSound;

    private string actorName;

    private string actorTalking;

    private bool canBeDisabledByTime;

    private bool alwaysInCamera;

    private TypewriterCore typewriter;

    private bool enableDespawnGuideOnEOS;

    /// <summary>
    /// Holds the pointer choice from Initialize. Start applies it again, so Initialize is expected
    /// to run before Start, and clamping only hides the pointer when this flag is true.
    /// </summary>
    private bool originalHasPoint;

    public bool IsEOS { get; private set; }

    private void Update()
    {
        if (!IsEOS)
        {
            if (actorTalking.Length == 0)
            {
                IsEOS = true;
            }
            if (!typewriter.isShowingText && waitForSayingTimer.Update(Time.deltaTime))
            {
                IsEOS = true;
            }
        }
        else
        {
            if (enableDespawnGuideOnEOS)
            {
                if (!despawnGuide.gameObject.activeSelf)
                {
                    despawnGuide.gameObject.SetActive(value: true);
                }
            }
            else if (despawnGuide.gameObject.activeSelf)
            {
                despawnGuide.gameObject.SetActive(value: false);
            }
            if (canBeDisabledByTime && disableTimer.Update(Time.deltaTime))
            {
                // Destruction happens only after end of speech, and only once a positive lifetime
                // has run out.
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }

    private void Awake()
    {
        typewriter = talkingText.GetComponent<TypewriterCore>();
    }

    private void Start()
    {
        point.gameObject.SetActive(originalHasPoint);
        // English types at speed 3 and other languages at 1, before the spawn sound plays.
        if (LocalizationManager.Instance.CurrentLanguage == LocalizationManager.English)
        {
            typewriter.SetTypewriterSpeed(3f);
        }
        else
        {
            typewriter.SetTypewriterSpeed(1f);
        }
        if ((bool)spawnSound)
        {
            spawnSound.Play();
        }
    }

    protected virtual void LateUpdate()
    {
        // Without a speaker, the bubble's own position is the starting point for clamping.
        Vector3 position = base.transform.position;
        if ((bool)speaker)
        {
            position = speaker.position;
        }
        if (alwaysInCamera)
        {
            Camera main = Camera.main;
            if ((bool)main)
            {
                // Camera half-height is orthographicSize and half-width is that times aspect.
                // Bubble sizes in UI pixels are divided by 16 to get world units, matching the 16
                // used in UpdateHeight.
                float orthographicSize = main.orthographicSize;
                float num = orthographicSize * main.aspect;
                Vector3 position2 = main.transform.position;
                float num2 = talkboxRoot.transform.localPosition.y / 16f;
                float num3 = wrapper.sizeDelta.y / 16f;
                float num4 = wrapper.sizeDelta.x / 16f;
                if (nameText.gameObject.activeSelf)
                {
                    num3 += nameText.preferredHeight / 16f;
                }
                bool flag = false;
                // The left edge is checked first, so a bubble wider than the view sticks to the
                // left margin. For example, camera x 0, size 5 and aspect 16:9 give a half-width
                // of about 8.89. A 64-pixel wrapper is 4 units, so a speaker at x -8 puts the left
                // edge at -10, past -8.39, and x becomes -8.89 + 0.5 + 2 = -6.39.
                if (position.x - num4 / 2f <= position2.x - num + margin_X)
                {
                    position.x = position2.x - num + margin_X + num4 / 2f;
                    flag = true;
                }
                else if (position.x + num4 / 2f >= position2.x + num - margin_X)
                {
                    position.x = position2.x + num - margin_X - num4 / 2f;
                    flag = true;
                }
                // Vertically, the bubble's bottom is the speaker plus the talkbox offset, and its
                // top adds the wrapper height plus the name label height when the label is shown.
                if (position.y + num2 <= position2.y - orthographicSize + margin_Y)
                {
                    position.y = position2.y - orthographicSize + margin_Y - num2;
                    flag = true;
                }
                else if (position.y + num2 + num3 >= position2.y + orthographicSize - margin_Y)
                {
                    position.y = position2.y + orthographicSize - margin_Y - num2 - num3;
                    flag = true;
                }
                if (originalHasPoint)
                {
                    // A clamped bubble no longer sits over its speaker, so the pointer stays
                    // hidden until the bubble is back inside the margins.
                    if (flag)
                    {
                        point.gameObject.SetActive(value: false);
                    }
                    else
                    {
                        point.gameObject.SetActive(value: true);
                    }
                }
            }
        }
        base.transform.position = position;
        // Height follows the actor's top edge every frame, overriding the height passed to
        // Initialize.
        if ((bool)topdownActor)
        {
            UpdateHeight(topdownActor.YPos + topdownActor.size.y);
        }
    }

    private void OnDestroy()
    {
        talkingText.text = "";
        speaker = null;
        enableDespawnGuideOnEOS = false;
        despawnGuide.gameObject.SetActive(value: false);
        useCustomSpeechSound = false;
        customSpeechSound = null;
        topdownActor = null;
    }

    public void Initialize(float height, string name, string talking, float time, bool hasPoint = true, bool alwaysInCamera = false)
    {
        this.alwaysInCamera = alwaysInCamera;
        actorName = name;
        actorTalking = talking;
        UpdateHeight(height);
        if (name == "")
        {
            nameText.gameObject.SetActive(value: false);
            nameText.text = "";
            talkingText.rectTransform.offsetMax = new Vector2(talkingText.rectTransform.offsetMax.x, -3f);
        }
        else
        {
            nameText.gameObject.SetActive(value: true);
            nameText.text = actorName;
            talkingText.rectTransform.offsetMax = new Vector2(talkingText.rectTransform.offsetMax.x, -8f);
        }
        talkingText.text = talking;
        UpdateWrapperSize();
        sayingTimer.Ratio = 0f;
        waitForSayingTimer.Ratio = 0f;
        // A time of zero or less keeps the bubble until it is destroyed elsewhere, and a positive
        // lifetime only starts counting after end of speech.
        canBeDisabledByTime = time > 0f;
        disableTimer.time = time;
        disableTimer.SetTimer(0f);
        IsEOS = false;
        originalHasPoint = hasPoint;
        point.gameObject.SetActive(hasPoint);
    }

    public void SetSpeaker(Transform speaker)
    {
        this.speaker = speaker;
    }

    public void SetTopdownActor(TopdownActorRenderingMetadata topdownActor)
    {
        // A null actor is ignored and any previous one is kept; a valid actor updates the height
        // at once instead of waiting for LateUpdate.
        if (!(topdownActor == null))
        {
            this.topdownActor = topdownActor;
            UpdateHeight(topdownActor.YPos + topdownActor.size.y);
        }
    }

    private void UpdateHeight(float height)
    {
        if (Mathf.Abs(height) > float.Epsilon)
        {
            // Near-zero heights snap to the anchor; otherwise, for example, a height of 1.5
            // becomes 24 local units.
            talkboxRoot.transform.localPosition = new Vector3(0f, height * 16f, 0f);
        }
        else
        {
            talkboxRoot.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
    }

    public void SetSpeechSound(StudioEventEmitter speechSound)
    {
        useCustomSpeechSound = true;
        customSpeechSound = speechSound;
    }

    public void Skip()
    {
        typewriter.SetTypewriterSpeed(10f);
    }

    public void EnableDespawnGuideOnEOS()
    {
        enableDespawnGuideOnEOS = true;
    }

    public void DisableDespawnGuideOnEOS()
    {
        enableDespawnGuideOnEOS = false;
    }

    private void UpdateWrapperSize()
    {
        // Uses the same width rule as the pooled bubble: text width plus 6, capped at maxWidth,
        // then raised to the name width plus 6, then to at least 11. For example, text of 30 with
        // no name gives 36.
        float num = talkingText.preferredWidth + 6f;
        if (num > maxWidth)
        {
            num = maxWidth;
        }
        else if (num < nameText.preferredWidth + 6f)
        {
            num = nameText.preferredWidth + 6f;
        }
        else if (num < 11f)
        {
            num = 11f;
        }
        wrapper.sizeDelta = new Vector2(num, 0f);
        float num2 = 0f;
        if (nameText.text != "")
        {
            num2 = nameText.rectTransform.sizeDelta.y + 1f;
        }
        wrapper.sizeDelta = new Vector2(wrapper.sizeDelta.x, talkingText.preferredHeight + 6f + num2);
    }

    public void OnCharacterVisible(char c)
    {
        // A custom sound set by SetSpeechSound replaces speechSound for every revealed character,
        // even when that custom emitter is missing.
        if (useCustomSpeechSound)
        {
            if ((bool)customSpeechSound)
            {
                customSpeechSound.Play();
            }
        }
        else if ((bool)speechSound)
        {
            speechSound.Play();
        }
    }
}
