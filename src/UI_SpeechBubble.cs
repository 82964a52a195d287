/*
 * Drives a pooled world-space speech bubble. Initialize sets the name and text, sizes the box and
 * arms the timers, and the typewriter reveals the characters while a speech sound plays for each
 * one. Update marks end of speech once typing stops and a short wait passes. After that it toggles
 * the despawn guide and, when a positive lifetime was given, counts it down and despawns.
 * LateUpdate keeps the bubble on its speaker and above any top-down actor, and OnDespawn resets
 * per-use state for the next spawn.
 */
using System.Collections;
using System.Collections.Generic;
using Febucci.UI.Core;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SpeechBubble : UI_ObjectPoolable
{
    public RectTransform talkboxRoot;

    public RectTransform wrapper;

    public VerticalLayoutGroup wrapperLayoutGroup;

    public CanvasGroup wrapperCanvasGroup;

    public float maxWidth = 200f;

    public bool useUpdateOldWrapperSize = true;

    public TextMeshProUGUI nameText;

    public TextMeshProUGUI talkingText;

    public Transform point;

    public Transform speaker;

    public StudioEventEmitter speechSound;

    [Header("Despawn Guide")]
    public RectTransform despawnGuide;

    private TopdownActorRenderingMetadata topdownActor;

    private Coroutine initializeCoroutine;

    private Timer sayingTimer = new Timer(0.03f);

    private Timer waitForSayingTimer = new Timer(0.1f, autoSetActive: false, autoRevertRatio: false);

    private readonly Timer disableTimer = new Timer();

    private bool useCustomSpeechSound;

    private StudioEventEmitter customSpeechSound;

    private string actorName;

    private string actorTalking;

    private bool canBeDisabledByTime;

    private TypewriterCore typewriter;

    private bool enableDespawnGuideOnEOS;

    public bool IsEOS { get; private set; }

    private void Update()
    {
        // Initialize must run before the first Update, since actorTalking is read here; an empty
        // line ends speech at once.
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
            // The lifetime only counts after end of speech, so total display is typing time, plus
            // the wait, plus time.
            if (canBeDisabledByTime && disableTimer.Update(Time.deltaTime))
            {
                Despawn();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        typewriter = talkingText.GetComponent<TypewriterCore>();
    }

    private void LateUpdate()
    {
        if ((bool)speaker)
        {
            base.transform.position = speaker.position;
        }
        if ((bool)topdownActor)
        {
            UpdateHeight(topdownActor.YPos + topdownActor.size.y);
        }
    }

    public override EUIObjectPoolingParent GetParent()
    {
        return EUIObjectPoolingParent.World;
    }

    public override void OnDespawn()
    {
        talkingText.text = "";
        speaker = null;
        enableDespawnGuideOnEOS = false;
        despawnGuide.gameObject.SetActive(value: false);
        useCustomSpeechSound = false;
        customSpeechSound = null;
        topdownActor = null;
        if ((bool)wrapperLayoutGroup)
        {
            wrapperLayoutGroup.childControlWidth = true;
        }
        if (initializeCoroutine != null)
        {
            StopCoroutine(initializeCoroutine);
        }
    }

    public override void OnSpawn()
    {
        point.gameObject.SetActive(value: true);
        // English text types at speed 3 and other languages at 1, while Skip raises it to 10.
        if (LocalizationManager.Instance.CurrentLanguage == LocalizationManager.English)
        {
            typewriter.SetTypewriterSpeed(3f);
        }
        else
        {
            typewriter.SetTypewriterSpeed(1f);
        }
    }

    public void Initialize(float height, string name, string talking, float time, bool hasPoint = true)
    {
        actorName = name;
        actorTalking = talking;
        UpdateHeight(height);
        // An empty name hides the name label and moves the text top to -3 instead of -8, taking
        // over the label's space.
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
        // The wrapper is either sized at once, or hidden while the coroutine picks a width after
        // layout has had time to run.
        if (useUpdateOldWrapperSize)
        {
            UpdateWrapperSize();
        }
        else
        {
            wrapperCanvasGroup.alpha = 0f;
            StartCoroutine(waitInitialize());
        }
        sayingTimer.Ratio = 0f;
        waitForSayingTimer.Ratio = 0f;
        // A time of zero or less keeps the bubble up until it is despawned elsewhere.
        canBeDisabledByTime = time > 0f;
        disableTimer.time = time;
        disableTimer.SetTimer(0f);
        IsEOS = false;
        point.gameObject.SetActive(hasPoint);
    }

    private IEnumerator waitInitialize()
    {
        yield return new WaitForSeconds(0.05f);
        // Text at or above maxWidth gets a fixed width of maxWidth with childControlWidth off, so
        // it wraps; shorter text lets the layout group size it. The extra 0.1 s wait keeps the
        // bubble invisible while that layout settles.
        if (talkingText.preferredWidth >= maxWidth)
        {
            wrapperLayoutGroup.childControlWidth = false;
            Vector2 sizeDelta = talkingText.rectTransform.sizeDelta;
            sizeDelta.x = maxWidth;
            talkingText.rectTransform.sizeDelta = sizeDelta;
        }
        else
        {
            wrapperLayoutGroup.childControlWidth = true;
        }
        yield return new WaitForSeconds(0.1f);
        wrapperCanvasGroup.alpha = 1f;
    }

    public void SetTopdownActor(TopdownActorRenderingMetadata topdownActor)
    {
        this.topdownActor = topdownActor;
    }

    private void UpdateHeight(float height)
    {
        // Heights within float.Epsilon of zero snap the box to the anchor; other heights are
        // scaled by ParentRoot.PPU.
        if (Mathf.Abs(height) > float.Epsilon)
        {
            talkboxRoot.transform.localPosition = new Vector3(0f, height * ParentRoot.PPU, 0f);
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
        // Width is text width plus 6, capped at maxWidth, else raised to fit the name, else at
        // least 11. For example, text of 250 gives 200, text of 40 with a name of 60 gives 66, and
        // empty text with no name gives 11. Because the name check comes after the cap, a long
        // name exceeds maxWidth only when the text is under it.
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
        // Height is text height plus 6, plus the name label's height and 1 when a name is shown.
        wrapper.sizeDelta = new Vector2(wrapper.sizeDelta.x, talkingText.preferredHeight + 6f + num2);
    }

    public void OnCharacterVisible(char c)
    {
        // Once SetSpeechSound is called, a missing custom emitter means silence, with no fallback
        // to speechSound, until OnDespawn clears the flag.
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
