/*
 * Drives a statue puzzle whose response to interaction depends on global switches: it plays a
 * monologue, opens a two-option choice, shows an image message, or runs the plate-light completion
 * sequence. The choice either hands the player the puzzle items or, when all are held, checks
 * their inventory layout, removes them and plays a cutscene. Update polls switches every frame to
 * run a plate-light state machine and spawn particles, pushing one shared MaterialPropertyBlock to
 * all plate lights. The locked and isMonologue flags are set by the coroutines and the choice
 * callback, and they gate further interaction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class ArkStatue : MonoBehaviour
{
    public RectTransform  puzzleImagePrefab;
    public RectTransform  puzzleTextPrefab;

    [Header("CutScene")]
    public CutScenePlayer cutScenePlayer;

    [Header("Plate")]
    public SpriteRenderer plateSpriteRenderer;

    public Sprite emptyPlate;
    public Sprite completePlate;

    [Header("Sound")]
    public StudioEventEmitter solveSoundEvent;


    /// <summary>
    /// Order matters: the item at index i must sit at offset (i % 4, i / 4) from item 0's inventory
    /// cell for the puzzle to count as solved.
    /// </summary>
    public List<ItemEntity>         puzzleItems             = new List<ItemEntity>();
    public List<LocalizedString>    monologueStrings        = new List<LocalizedString>();
    public List<LocalizedString>    completeMonologueStrings = new List<LocalizedString>();
    public LocalizedString          choiceFirstPickUpName   = new LocalizedString("");
    public LocalizedString          choiceSolveName         = new LocalizedString("");
    public LocalizedString          choicePickUpName        = new LocalizedString("");
    public LocalizedString          choiceQuitName          = new LocalizedString("");

    public LocalizedString          successMessageString    = new LocalizedString("");
    public LocalizedString          failMessageString       = new LocalizedString("");

    public LocalizedString          failMessageString_NotEnoughSpace = new LocalizedString("");

    /// <summary>
    /// Refilled by Choice and keyed by item id, so two puzzle items sharing an id would make Add
    /// throw.
    /// </summary>
    private Dictionary<int, ItemPosition>                  itemPositions         = new Dictionary<int, ItemPosition>();

    Interactable                    interactable;
    /// <summary>
    /// While true, Interactable_CheckInteractable reports the statue as not interactable. It is set
    /// during the choice and held through the solve cutscene.
    /// </summary>
    bool                            locked;
    UI_SpeechBubble                 currentSaying;
    bool                            isMonologue;
    Timer                           checkLightSwitchKeyTimer      = new Timer(0.1f);
    [Header("Light")]
    public SpriteRenderer[]         plateLights                   = new SpriteRenderer[0];
    public Material[]               plateLightMaterials           = new Material[0];
    /// <summary>
    /// 0 waits for ArkShrinePlateLightOn to turn on, 1 keeps the lights on until it turns off, and
    /// 2 dissolves the lights and releases the particles.
    /// </summary>
    public int phase = 0;
    /// <summary>
    /// Next lightParticles slot to release during phase 2; it advances by at most one per frame.
    /// </summary>
    int particleIdx;
    /// <summary>
    /// Falls from 1 to 0 at 0.33 per second (about 3 s) in phase 2 and is written to _SplitValue.
    /// </summary>
    public float disappearValue = 1f;
    /// <summary>
    /// Floors at 1.4. PuzzleCompleteCoroutine spikes it to 9.5, and at 11 per second it decays back
    /// in about (9.5 - 1.4) / 11 ≈ 0.74 s.
    /// </summary>
    private float plateLightsIntensity = 1.4f;

    [Header("Light Particle")]
    public GameObject[] lightParticles = new GameObject[0];
    Timer particleTimer = new Timer(0.03f);

    [Header("Event Canvas")]
    public StudioEventEmitter touchLightSound;
    public StudioEventEmitter arkShrineParticleLoopSound;

    public GameObject completePuzzleEventCanvas;

    MaterialPropertyBlock lightMpb;

    private void Awake()
    {
        interactable                    = GetComponent<Interactable>();
        // OnInteractionDisabled gets two handlers: HandleDisable ends a running monologue and
        // HandleDisabled clears the highlight flag.
        interactable.OnInteraction      += HandleInteraction;
        interactable.OnInteractionDisabled += HandleDisable;
        interactable.CheckInteractable  += Interactable_CheckInteractable;
        
        interactable.OnInteractionHighlighted  += HandleHighlighted;
        interactable.OnInteractionDisabled  += HandleDisabled;

        // The destiny switch wins and shows the completed plate; otherwise a checked tablet shows
        // the empty plate, and if neither is set the renderer is left as authored.
        if(SwitchManager.GetDestinySwitch("FillTheCliffClear"))
        {
            plateSpriteRenderer.enabled = true;
            plateSpriteRenderer.sprite  = completePlate;
        }
        else if(SwitchManager.GetSwitch("CheckTablet_Done"))
        {
            plateSpriteRenderer.enabled = true;
            plateSpriteRenderer.sprite  = emptyPlate;
        }

        lightMpb = new MaterialPropertyBlock();
    }

    private void OnDestroy()
    {
        // Mirrors every subscription from Awake so the Interactable stops calling into this
        // destroyed component.
        interactable.OnInteraction -= HandleInteraction;
        interactable.OnInteractionDisabled -= HandleDisable;
        interactable.CheckInteractable -= Interactable_CheckInteractable;

        interactable.OnInteractionHighlighted  -= HandleHighlighted;
        interactable.OnInteractionDisabled  -= HandleDisabled;
    }

    bool isHighlighted;
    private void HandleHighlighted()
    {
        isHighlighted = true;
    }

    private void HandleDisabled()
    {
        isHighlighted = false;
    }

    private void Update()
    {
        // Walking away from a monologue (the highlight is lost) despawns the bubble, restores the
        // guide and unlocks, and the cleared isMonologue makes the coroutine stop.
        if(currentSaying && isMonologue && !isHighlighted)
        {
            if(currentSaying)
            {
                currentSaying.Despawn();
                currentSaying = null;
            }
            interactable.hideGuide  = false;
            isMonologue             = false;

            locked              = false;
        }

        plateLightsIntensity -= Time.deltaTime * 11f;
        if(plateLightsIntensity < 1.4f)
        {
            plateLightsIntensity = 1.4f;
        }

        lightMpb.SetFloat("_NoiseGlowIntensity", plateLightsIntensity);

        // Each time particleTimer fires (0.03 s interval), a clone of a random lightParticles
        // entry is spawned at that entry's own position and rotation.
        if(SwitchManager.GetSwitch("ArkShrineParticleFxGo"))
        {
            if(particleTimer.Update(Time.deltaTime)){
                GameObject particle = lightParticles.GetRandom();
                Instantiate(particle, particle.transform.position, particle.transform.rotation).gameObject.SetActive(true);
            }
        }

        if(phase == 0)
        {
            if(SwitchManager.GetSwitch("ArkShrinePlateLightOn"))
            {
                phase = 1;
                foreach(SpriteRenderer plateLight in plateLights) plateLight.gameObject.SetActive(true);
            }
        }
        else if(phase == 1)
        {
            // Turning the switch off starts the dissolve from a full value and the first particle.
            if (!SwitchManager.GetSwitch("ArkShrinePlateLightOn", true))
            {
                disappearValue      = 1;
                particleIdx         = 0;
                phase               = 2;
            }
        }
        else if (phase == 2)
        {
            disappearValue          -= Time.deltaTime * 0.33f;

            // make the light particle to dissapear        
            int idx = (int)((1f - disappearValue) * 1.2f * lightParticles.Length - 1f);
            // Releases particles in proportion to progress. Example with 10 particles and
            // disappearValue 0.5: idx = (0.5 * 1.2 * 10 - 1) = 5, so slots up to 5 may go. The 1.2
            // factor means the last slot becomes eligible once disappearValue drops to about 0.17.
            if(particleIdx <= Mathf.Min(idx, lightParticles.Length- 1))
            {
                if(lightParticles[particleIdx])
                {
                    lightParticles[particleIdx].gameObject.SetActive(true);
                    // Detaching makes the particle a scene root so it no longer follows the
                    // statue. The slot is nulled so it is never released twice.
                    lightParticles[particleIdx].transform.SetParent(null);
                    lightParticles[particleIdx] = null;
                }
                
                particleIdx += 1;
            }

            lightMpb.SetFloat("_SplitValue", disappearValue);

            // Phase stays 2 afterwards, so the lights are hidden once and the dissolve holds at 0.
            if(disappearValue <= 0f)
            {
                phase = 2;
                disappearValue = 0;
                foreach(SpriteRenderer plateLight in plateLights) plateLight.gameObject.SetActive(false);
            }
        }
        // One block carries both _NoiseGlowIntensity and _SplitValue, so every plate light gets
        // the same values each frame.
        foreach (SpriteRenderer plateLight in plateLights) plateLight.SetPropertyBlock(lightMpb);
    }

    private void HandleDisable()
    {
        // Clearing isMonologue also makes the running coroutine break out after the current bubble
        // closes.
        if(isMonologue)
        {
            if(currentSaying)
            {
                currentSaying.EnableDespawnGuideOnEOS();
                currentSaying.Despawn();
                currentSaying = null;
            }
            isMonologue = false;
        }
    }

    private bool Interactable_CheckInteractable()
    {
        return !locked;
    }

    private void HandleInteraction(GameObject obj)
    {
        // With a bubble up, the first press skips to the end of its text and the next press closes
        // it, and neither press starts a new action.
        if(currentSaying)
        {
            if(!currentSaying.IsEOS) currentSaying.Skip();
            else
            {
                currentSaying.Despawn();
                currentSaying = null;
            }
            return;
        }

        if(obj.TryGetComponent(out UnitAvatar avatar))
        {
            if(SwitchManager.GetSwitch("ArkShrinePlateLightOn"))
            {
                // 이벤트가 아직 안 끝났음
                if(!SwitchManager.GetSwitch("ArkShrinePuzzleComplete"))
                {
                    SwitchManager.SetSwitch("ArkShrinePuzzleComplete", true);
                    StartCoroutine(PuzzleCompleteCoroutine(avatar));
                }
                return;
            }

            // Before the stand is restored, the first visit plays the monologue and later visits
            // go straight to the choice.
            if(!SwitchManager.GetSwitch("RestoreTablet_Done") && !SwitchManager.GetDestinySwitch("FillTheCliffClear")) // 받침대를 아직 복원하지 않은 경우
            {
                // Check 하지 않은 경우 혼잣말
                if(!SwitchManager.GetSwitch("CheckTablet_Done"))
                {
                    StartCoroutine(MonologueCoroutine(avatar));
                }
                // Check 한 경우 바로 선택
                else
                {
                    Choice(avatar, null);
                }
            }
            else // 받침대를 이미 복원한 경우
            {
                // Once restored, confirming the image message starts the post-completion
                // monologue.
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes_Shrine(puzzleImagePrefab, puzzleTextPrefab, () =>
                {
                    StartCoroutine(CompleteMonologueCoroutine(avatar));
                });
            }
        }
    }

    IEnumerator MonologueCoroutine(UnitAvatar avatar)
    {
        interactable.hideGuide = true;
        isMonologue = true;

        // Shows each string in turn, waiting 0.2 s and then until the bubble is gone. If
        // isMonologue was cleared elsewhere, it stops early and only the guide is restored.
        foreach(var str in monologueStrings)
        {
            currentSaying = avatar.CreateSpeechBubble(Loc._(str.key));
            currentSaying.EnableDespawnGuideOnEOS();

            yield return new WaitForSeconds(0.2f);
            while (avatar.IsSpeechBubbleSpawned())
            {
                yield return null;
            }

            if(!isMonologue)
            {
                break;
            }
        }

        if(!isMonologue)
        {
            interactable.hideGuide = false;
        }
        else
        {
            // A finished monologue locks and opens the choice, and the choice's end callback shows
            // the guide again.
            isMonologue = false;
            
            locked  = true;

            yield return new WaitForSeconds(0.2f);
            Choice(avatar, () =>
            {
                interactable.hideGuide = false;
            });
        }
    }

    void Choice(UnitAvatar avatar, System.Action endChoice)
    {
        locked                      = true;
        UI_ConversationChoicePanel panel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        bool hasAll                 = true;

        itemPositions.Clear();
        // The scan stops at the first missing item, leaving itemPositions partial, but the
        // positions are only read when hasAll stayed true.
        foreach(var item in puzzleItems)
        {
            if(!avatar.Inventory.HasItem(item, out sbyte x, out sbyte y, out _))
            {
                hasAll              = false;
                break;
            }
            itemPositions.Add(item.id, new ItemPosition(x, y));
        }

        // The first option's label is first pick-up before the tablet is checked, solve when all
        // items are held, and pick-up otherwise. The second option is quit.
        List<ConversationChoice> choices = new List<ConversationChoice>() 
        { 
            new ConversationChoice(!SwitchManager.GetSwitch("CheckTablet_Done") ? choiceFirstPickUpName : hasAll ? choiceSolveName : choicePickUpName, true, null), 
            new ConversationChoice(choiceQuitName, true, null), 
        };

        panel.SetChoices(choices, (idx) =>
        {
            // 풀기
            if(idx == 0)
            {
                SwitchManager.SetSwitch("CheckTablet_Done", true);
                plateSpriteRenderer.enabled = true;
                plateSpriteRenderer.sprite  = emptyPlate;

                if(hasAll)
                {
                    ItemPosition pos1       = itemPositions[puzzleItems[0].id];
                    bool isAnwser           = true;
                    // Item 0 is the anchor. For example, with item 0 at (2,1), item 5 (dx 1, dy 1)
                    // must be at (3,2) and item 4 (dx 0, dy 1) at (2,2).
                    for(int i = 1; i < puzzleItems.Count; i ++)
                    {
                        int dx              = i % 4;
                        int dy              = i / 4;

                        if(itemPositions[puzzleItems[i].id] != pos1 + new ItemPosition(dx, dy))
                        {
                            isAnwser        = false;
                            break;
                        }
                    }

                    if(isAnwser)
                    {
                        var fmodInstance = solveSoundEvent;
				        if(fmodInstance) fmodInstance.Play();

                        plateSpriteRenderer.enabled = true;
                        plateSpriteRenderer.sprite  = completePlate;
                        // Removal happens inside a Permission scope on the inventory, which the
                        // using block disposes after the cutscene starts.
                        using (new GridInventory.Permission(avatar.Inventory))
                        {
                            for (int i = 0; i < puzzleItems.Count; i ++)
                            {
                                ItemPosition pos        = itemPositions[puzzleItems[i].id];
                                avatar.Inventory.ForceRemoveItem(pos.x, pos.y);
                            }

                            cutScenePlayer.PlayCutScene();
                            // The handler is attached right after the cutscene starts, and the
                            // return below skips the final unlock, so the statue stays locked
                            // until the cutscene ends.
                            cutScenePlayer.onEndCutscene += () =>
                            {
                                locked = false;
                            };

                            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.05f, 0.2f, 1f);
                        }
                        return;
                    }
                    else
                    {
                        // 실패 메시지
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(failMessageString.ToString(), 2.5f);
                        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().Open();
                        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().SetInventoryMode(UI_CharacterStatusPanel.EInventoryMode.None);
                    }
                }
                else
                {
                    // Cells in the last inventory row: storage 14 with width 4 gives 2, and
                    // storage 16 gives 0, which is treated as a full row of 4.
                    int lastBoxCount        = avatar.Inventory.CurrentInventoryStorage % avatar.Inventory.Width;
                    if(lastBoxCount == 0) lastBoxCount = avatar.Inventory.Width;

                    // A 4×4 area is required: the grid is refused if it is narrower or shorter
                    // than 4, or exactly 4 rows tall with a partial last row.
                    if(avatar.Inventory.Width < 4 || avatar.Inventory.Height < 4 ||
                        (avatar.Inventory.Height == 4 && lastBoxCount < 4))
                    {
                        UIManager.Instance.GetElement<UI_SystemMessage>().Open(failMessageString_NotEnoughSpace.ToString(), 2.5f);
                    }
                    else
                    {
                        // Adds only the missing items, in shuffled order, each with a freshly
                        // generated instance id.
                        List<ItemEntity> target = new List<ItemEntity>(puzzleItems.ToArray());
                        target.Shuffle();

                        foreach(var item in target)
                        {
                            if(!avatar.Inventory.HasItem(item, out _, out _, out _))
                            {
                                avatar.Inventory.AddItem(new ItemMetadata(ItemDatabase.GenerateInstanceID(new System.Random()), item.id, 1));
                            }
                        }
                    }
                }
            }

            // Reached after a failed check, an item grant, a space refusal or quit, so the guide
            // is restored and the statue unlocked.
            endChoice?.Invoke();
            locked  = false;
        }, true);

        panel.Open();
        panel.transform.position = avatar.transform.position;
    }

    IEnumerator CompleteMonologueCoroutine(UnitAvatar avatar)
    {
        // Like MonologueCoroutine, but it always ends by restoring the guide and flag, and it
        // opens no choice.
        interactable.hideGuide = true;
        isMonologue = true;

        foreach(var str in completeMonologueStrings)
        {
            currentSaying = avatar.CreateSpeechBubble(Loc._(str.key));
            currentSaying.EnableDespawnGuideOnEOS();

            yield return new WaitForSeconds(0.2f);
            while (avatar.IsSpeechBubbleSpawned())
            {
                yield return null;
            }

            if(!isMonologue)
            {
                break;
            }
        }

        isMonologue = false;
        interactable.hideGuide = false;
    }


    IEnumerator PuzzleCompleteCoroutine(UnitAvatar avatar)
    {
        // Disables interaction and movement for about 17 s (2 + 1.5 + 8 + 1.5 + 3.5 + 0.5) while
        // the light and particle sequence plays.
        interactable.enabled    = false;
        avatar.CanMove          = false;

        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 0, 0.3f), 1, EFlashScreenTImeType.SCALED);
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.06f, 4f, 1f);
        if(touchLightSound)
        {
            touchLightSound.Play();
        }

        // Update decays this flash back to 1.4.
        plateLightsIntensity    = 9.5f;


        yield return new WaitForSeconds(2f);

        SwitchManager.SetSwitch("ArkShrineParticleFxGo", true);
        if(arkShrineParticleLoopSound)
        {
            arkShrineParticleLoopSound.Play();

        }

        yield return new WaitForSeconds(1.5f);

        Instantiate(completePuzzleEventCanvas, null);

        yield return new WaitForSeconds(8f);

        // Turning the light switch off moves Update from phase 1 to the phase 2 dissolve.
        SwitchManager.SetSwitch("ArkShrinePlateLightOn", false);
        SwitchManager.SetSwitch("ArkShrineParticleFxGo", false);
        GameCamera.Instance.glitch.Play(0);

        yield return new WaitForSeconds(1.5f);

        if(arkShrineParticleLoopSound)
        {
            arkShrineParticleLoopSound.Stop();
        }

        yield return new WaitForSeconds(3.5f);

        avatar.CreateEmoji(UnitAvatar.EEmoji.Question);

        yield return new WaitForSeconds(0.5f);

        avatar.CanMove          = true;
        interactable.enabled    = true;

        // Set last, so later interactions take the restored-stand branch.
        SwitchManager.SetSwitch("RestoreTablet_Done", true);
    }
}
