/*
 * Drives a cloud sprite that trails the avatar of the ComboEffect_DarkCloud passed to SetParent,
 * fading it in or out each frame from the parent's active flag, its darkCloud and eternal counts,
 * and whether that avatar or its leader is in battle. Update does nothing until SetParent runs,
 * and Start hides the cloud first, so an unparented cloud stays invisible. Start wires both
 * animators: bigCloud picks the small or big idle, and Attack fires one of three triggers that the
 * lightning animator turns into the attack of matching size. The parent side pushes the count and
 * radius through SetCloudValue and SetCloudRadius.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using TMPro;
using UnityEngine.UI;
using Mirror;
using Steamworks;
using FMODUnity;

public class DarkCloudObject : MonoBehaviour
{
    ComboEffect_DarkCloud parent;

    public SpriteRenderer cloudRenderer;
    public SpriteRenderer cloudShadow;
    public Animator2D_Basic cloudAnimator;
    public Animator2D_Basic cloudLightningAnimator;
    public VisualEffect cloudAreaEffect;
    public Canvas cloudValueCanvas;
    public TextMeshProUGUI cloudValueText;
    public GameObject cloudValueMaxTextObj;
    public Image cloudCooldownImage;

    public bool bigCloud;
    /// <summary>
    /// Only an owned cloud shows its area effect (see SetCloudVisible).
    /// </summary>
    public bool isOwned;

    /// <summary>
    /// Records whether SetCloudVisible was last called with true, so renderers are toggled only
    /// when the state changes and not every frame.
    /// </summary>
    bool isVisible;

    public Trigger attackTrigger = new Trigger();
    public Trigger attackTrigger2 = new Trigger();
    public Trigger attackTrigger3 = new Trigger();

    /// <summary>
    /// Kept in 0..1 and moved by Time.deltaTime, so a full fade in or out takes about one second.
    /// </summary>
    float cloudAlpha;

    Timer checkParentInBattleTimer = new Timer(0.2f);
    /// <summary>
    /// Refreshed only when checkParentInBattleTimer.Update returns true, not every frame.
    /// </summary>
    bool isParentInBattle;

    public Timer thunderSoundTimer = new Timer(10f);
    public StudioEventEmitter thunderSoundEvent;
    public StudioEventEmitter attackSoundEvent;

    public void SetParent(ComboEffect_DarkCloud parent)
    {
        this.parent = parent;
        cloudValueText.text = parent.darkCloud.ToString();
    }

    private void Start()
    {
        // Both animators follow bigCloud between IDLE and IDLE_BIG; the lightning animator also
        // leaves whichever idle is current on one of the three triggers, so an attack plays in the
        // size that matches bigCloud.
        cloudAnimator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE","IDLE_BIG",new FSMTransitionCriteria( () => bigCloud), false),
            new FSMTransitionMetadata("IDLE_BIG","IDLE",new FSMTransitionCriteria( () => !bigCloud), false),
        });
        cloudLightningAnimator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE","IDLE_BIG",new FSMTransitionCriteria( () => bigCloud), false),
            new FSMTransitionMetadata("IDLE_BIG","IDLE",new FSMTransitionCriteria( () => !bigCloud), false),

            new FSMTransitionMetadata("IDLE","ATTACK",new FSMTransitionCriteria( attackTrigger.IsTriggered), false),
            new FSMTransitionMetadata("ATTACK","IDLE" ,new FSMTransitionCriteria( () => true), true),

            new FSMTransitionMetadata("IDLE","ATTACK2",new FSMTransitionCriteria( attackTrigger2.IsTriggered), false),
            new FSMTransitionMetadata("ATTACK2","IDLE" ,new FSMTransitionCriteria( () => true), true),

            new FSMTransitionMetadata("IDLE","ATTACK3",new FSMTransitionCriteria( attackTrigger3.IsTriggered), false),
            new FSMTransitionMetadata("ATTACK3","IDLE" ,new FSMTransitionCriteria( () => true), true),

            new FSMTransitionMetadata("IDLE_BIG","ATTACK_BIG",new FSMTransitionCriteria( attackTrigger.IsTriggered), false),
            new FSMTransitionMetadata("ATTACK_BIG","IDLE_BIG" ,new FSMTransitionCriteria( () => true), true),

            new FSMTransitionMetadata("IDLE_BIG","ATTACK2_BIG",new FSMTransitionCriteria( attackTrigger2.IsTriggered), false),
            new FSMTransitionMetadata("ATTACK2_BIG","IDLE_BIG" ,new FSMTransitionCriteria( () => true), true),

            new FSMTransitionMetadata("IDLE_BIG","ATTACK3_BIG",new FSMTransitionCriteria( attackTrigger3.IsTriggered), false),
            new FSMTransitionMetadata("ATTACK3_BIG","IDLE_BIG" ,new FSMTransitionCriteria( () => true), true),
        });

        cloudAlpha = 0;
        SetCloudVisible(false);
        isVisible = false;
    }

    private void Update()
    {
        if (parent == null)
            return;

        cloudCooldownImage.fillAmount = parent.cloudRatio;

        if (parent.avatar != null)
        {
            // The cloud moves toward the avatar at 1.2 times the weighted gap per second. The Y
            // gap counts double and one unit is taken off, e.g. offset (3,2,0) gives (3,4,0),
            // magnitude 5, distance 4, speed 4.8. Within one weighted unit it stops, and past 20
            // it snaps onto the avatar.
            Vector3 toFollow = parent.avatar.transform.position - this.transform.position;
            Vector3 unitY = toFollow;
            unitY.y *= 2f;
            float distance = unitY.magnitude - 1f;
            if (distance < 0f)
                distance = 0f;

            if (distance > 20f)
                this.transform.position = parent.avatar.transform.position;
            else
                this.transform.position += toFollow.normalized * distance * Time.deltaTime * 1.2f;
        }

        if(checkParentInBattleTimer.Update(Time.deltaTime))
        {
            // Starts false, so a missing avatar hides the cloud.
            isParentInBattle = false;
            if(parent != null && parent.avatar != null)
            {
                // A unit with a leader uses the leader's battle state.
                if(parent.avatar.Leader == null)
                    isParentInBattle = parent.avatar.IsInBattle;
                else
                    isParentInBattle = parent.avatar.Leader.IsInBattle;
            }
        }

        // 오브젝트 보이기 체크
        if(!parent.isDarkCloudActive || (parent.darkCloud <= 0 && parent.eternal <= 0) || !isParentInBattle)
        {
            // 오브젝트 안 보임
            cloudAlpha -= Time.deltaTime;
            // The renderers stay enabled while fading and are switched off only once alpha reaches
            // 0.
            if(cloudAlpha < 0)
            {
                cloudAlpha = 0;
                if(isVisible)
                {
                    SetCloudVisible(false);
                    isVisible = false;
                }
            }
        }
        else
        {
            // Enabled before alpha ramps up from 0, so the fade-in is seen.
            if(!isVisible)
            {
                SetCloudVisible(true);
                isVisible = true;
            }

            // 오브젝트 보임
            cloudAlpha += Time.deltaTime;
            if(cloudAlpha > 1)
            {
                cloudAlpha = 1;
            }
            
            if(thunderSoundTimer.Update(Time.deltaTime))
            {
                // An int Random.Range(0, 2) gives 0 or 1, so each time the timer fires the thunder
                // plays with a 50% chance.
                if(Random.Range(0, 2) == 0)
                {
                    thunderSoundEvent.Play();
                }
            }
        }

        // Only the cloud fades; the shadow and value canvas simply switch on and off.
        cloudRenderer.color = new Color(1f, 1f, 1f, cloudAlpha);
    }

    public void SetCloudVisible(bool visible)
    {
        // On becoming visible, thunder plays at once if thunderSoundTimer holds more than 7.
        // Resetting it to 0 delays the next random thunder in Update.
        if(visible && thunderSoundTimer.GetTimer() > 7f)
        {
            thunderSoundEvent.Play();
            thunderSoundTimer.SetTimer(0f);
        }

        cloudRenderer.enabled = visible;
        cloudShadow.enabled = visible;
        cloudValueCanvas.enabled = visible;
        // The area effect shows only for an owned cloud.
        cloudAreaEffect.gameObject.SetActive(visible && isOwned);
    }

    public void SetCloudValue(int value)
    {
        cloudValueText.text = value.ToString();
        // The max marker shows once value reaches parent.MaxDarkCloud, so SetParent must have run.
        cloudValueMaxTextObj.SetActive(value >= parent.MaxDarkCloud);
    }

    public void SetCloudRadius(float radius)
    {
        cloudAreaEffect.SetFloat("radius", radius);
    }

    public void Attack()
    {
        // An int Random.Range(0, 3) gives 0, 1 or 2, so each attack variant is equally likely; the
        // sound plays on every call.
        switch(Random.Range(0, 3))
        {
            case 0:
                attackTrigger.SetValue(true);
                break;
            case 1:
                attackTrigger2.SetValue(true);
                break;
            case 2:
                attackTrigger3.SetValue(true);
                break;
        }
        attackSoundEvent.Play();
    }
}
