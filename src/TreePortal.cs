/*
 * Opens a portal once a player avatar comes within radius, provided targetSwitch is empty or that
 * switch is on; the check runs every 0.25 s until it succeeds. Opening moves both animators from
 * IDLE through BEGIN into CYCLE. Activate is separate: it lights lightObjs, enables
 * colliderObject, and only then lets the interactable accept interaction.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreePortal : MonoBehaviour
{
    public Animator2D_Basic portalAnimator;
    public Animator2D_Basic unlitAnimator;
    public Interactable interactable;
    public float radius = 2.0f;
    TopdownRigidbody[] hits = new TopdownRigidbody[5];

    public bool isOpened = false;
    public Timer targetSwitchCheckTimer = new Timer(0.25f);
    public string targetSwitch = "";

    bool isActivate = false;
    public GameObject[] lightObjs;

    public GameObject colliderObject;

    // Unity 에디터 기즈모 그리기
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    private void Start()
    {
        var animators = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "BEGIN", new FSMTransitionCriteria(() => { return isOpened; }), false),
            new FSMTransitionMetadata("BEGIN", "CYCLE", new FSMTransitionCriteria(() => { return true; }), true),
        };

        portalAnimator.SetTransition(animators);
        unlitAnimator.SetTransition(animators);

        // The interactable asks this callback, so interaction stays refused until Activate runs,
        // even if the portal is already open.
        interactable.CheckInteractable += () =>
        {
            return isActivate;
        };
    }

    private void Update()
    {
        // Once opened, the check stops for good; nothing here closes the portal again.
        if(!isOpened)
        {
            if(targetSwitchCheckTimer.Update(Time.deltaTime))
            {
               if(string.IsNullOrWhiteSpace(targetSwitch) || SwitchManager.GetSwitch(targetSwitch))
                {
                    // At most 5 bodies are examined per check.
                    int size = TopdownSpatialHash.CircleCastNonAlloc(transform.position, radius, hits);

                    for (int i = 0; i < size; ++i)
                    {
                        var rigidbody = hits[i].GetComponent<UnitAvatar>();

                        if (rigidbody)
                        {
                            isOpened = true;
                            return;
                        }
                    }
                }
            }
        }
    }

    public void Activate()
    {
        isActivate = true;

        foreach(var obj in lightObjs)
        {
            obj.SetActive(true);
        }

        if (colliderObject)
        {
            colliderObject.SetActive(true);
        }
    }
}
