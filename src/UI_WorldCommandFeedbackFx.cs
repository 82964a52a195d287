/*
 * Shows click feedback and a drag arrow at a world position. Start wires the feedback animator's
 * states. IDLE goes to CLICK_DOWN while clickFeedback is set, and CLICK_DOWN goes to CLICK_UP once
 * it clears. CLICK_UP has a transition back to CLICK_DOWN on a new press, listed before an
 * unconditional one to IDLE.
 */
using System.Collections.Generic;
using UnityEngine;


public class UI_WorldCommandFeedbackFx : UIBase
{
    /// <summary>
    /// Read by the transition criteria built in Start.
    /// </summary>
    public bool clickFeedback = false;
    public Animator2D_Basic clickFeedbackFx;
    public UI_ArrowHead arrowHead;

    private void Start()
    {
        var transitions = new List<FSMTransitionMetadata>();
        transitions.Add(new FSMTransitionMetadata("IDLE", "CLICK_DOWN", new FSMTransitionCriteria(() =>
        {
            return clickFeedback;
        })));
        transitions.Add(new FSMTransitionMetadata("CLICK_DOWN", "CLICK_UP", new FSMTransitionCriteria(() =>
        {
            return !clickFeedback;
        })));
        transitions.Add(new FSMTransitionMetadata("CLICK_UP", "CLICK_DOWN", new FSMTransitionCriteria(() =>
        {
            return clickFeedback;
        })));
        
        transitions.Add(new FSMTransitionMetadata("CLICK_UP", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        }),leaveTrigger:true));
        
        clickFeedbackFx.SetTransition(transitions);
    }

    /// <summary>
    /// Moves the effect to the given position and hides any arrow left from a previous drag.
    /// </summary>
    public void Initialize(Vector3 position)
    {
        transform.position = position;
        HideDrag();
    }

    /// <summary>
    /// Shows the arrow on the first drag call and points it along the angle
    /// BratavexUtility.GetAngle returns for the drag position and this object's position.
    /// </summary>
    public void SetDrag(Vector2 dragPosition)
    {
        if (!arrowHead.gameObject.activeSelf)
        {
            arrowHead.gameObject.SetActive(true);
        }
        
        var angle = BratavexUtility.GetAngle(dragPosition, transform.position);
        arrowHead.SetAngle(angle);
    }

    public void HideDrag()
    {
        arrowHead.gameObject.SetActive(false);
    }
}
