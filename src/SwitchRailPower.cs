/*
 * A rail junction that connects two sides at a time and turns clockwise on lever calls. Start
 * opens the rail sides for defaultType and builds the animator's state machine; a lever call sets
 * the rotate trigger unless a railcar sits on the switch, moving the animation to the next corner.
 * RotateValue advances currentType in the same clockwise order and updates the rail sides, so it
 * must run once per turn to keep the rail in step with the animation.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rail))]
public class SwitchRailPower : MonoBehaviour, IPower
{
    public Animator2D_SpriteRenderer animator2D;

    public EDefaultType defaultType;
    private EDefaultType currentType;

    private Rail rail;
    
    private Trigger rotateTrigger = new Trigger();

    /// <summary>
    /// Declared clockwise; RotateValue relies on this order, and the state machine below follows
    /// the same cycle.
    /// </summary>
    public enum EDefaultType
    {
        UpLeft,
        UpRight,
        DownRight,
        DownLeft,
    }

    private void Awake()
    {
        rail = GetComponent<Rail>();
    }

    private void Start()
    {
        currentType = defaultType;
        // Each corner opens exactly two sides: UpLeft sets up and left true, down and right false.
        rail.hasUpRail = defaultType == EDefaultType.UpLeft || defaultType == EDefaultType.UpRight;
        rail.hasDownRail = defaultType == EDefaultType.DownLeft || defaultType == EDefaultType.DownRight;
        rail.hasLeftRail = defaultType == EDefaultType.UpLeft || defaultType == EDefaultType.DownLeft;
        rail.hasRightRail = defaultType == EDefaultType.UpRight || defaultType == EDefaultType.DownRight;

        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>();

        // IDLE leaves straight for the corner matching defaultType; the lambdas read the field
        // when evaluated.
        transitions.Add(new FSMTransitionMetadata("IDLE", "UPLEFT", new FSMTransitionCriteria(() => defaultType == EDefaultType.UpLeft), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "UPRIGHT", new FSMTransitionCriteria(() => defaultType == EDefaultType.UpRight), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "DOWNLEFT", new FSMTransitionCriteria(() => defaultType == EDefaultType.DownLeft), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "DOWNRIGHT", new FSMTransitionCriteria(() => defaultType == EDefaultType.DownRight), false));

        // A corner moves to its rotate state only once RequestRotate has set the trigger.
        transitions.Add(new FSMTransitionMetadata("UPLEFT", "UPLEFT_ROTATE", new FSMTransitionCriteria(rotateTrigger.IsTriggered), false));
        // Rotate states pass unconditionally to the next corner clockwise.
        transitions.Add(new FSMTransitionMetadata("UPLEFT_ROTATE", "UPRIGHT", new FSMTransitionCriteria(() => true), true));

        transitions.Add(new FSMTransitionMetadata("UPRIGHT", "UPRIGHT_ROTATE", new FSMTransitionCriteria(rotateTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("UPRIGHT_ROTATE", "DOWNRIGHT", new FSMTransitionCriteria(() => true), true));

        transitions.Add(new FSMTransitionMetadata("DOWNRIGHT", "DOWNRIGHT_ROTATE", new FSMTransitionCriteria(rotateTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("DOWNRIGHT_ROTATE", "DOWNLEFT", new FSMTransitionCriteria(() => true), true));

        transitions.Add(new FSMTransitionMetadata("DOWNLEFT", "DOWNLEFT_ROTATE", new FSMTransitionCriteria(rotateTrigger.IsTriggered), false));
        transitions.Add(new FSMTransitionMetadata("DOWNLEFT_ROTATE", "UPLEFT", new FSMTransitionCriteria(() => true), true));

        animator2D.SetTransition(transitions);
    }

    /// <summary>
    /// The lever value is ignored; every call requests one turn.
    /// </summary>
    public void SetPowerByLever(bool value)
    {
        RequestRotate();
    }

    void RequestRotate()
    {
        bool posChecked = false;
        // A 1.125-unit box cast with zero distance acts as an overlap test at the switch, on the
        // Topdown1F layer only.
        RaycastHit2D[] hits = Physics2D.BoxCastAll(transform.position, Vector2.one * 1.125f, 0f, Vector2.zero, 0f, 1 << CombatManager.Topdown1FLayer);
        foreach (var hit in hits)
        {
            // Any railcar on the switch blocks the turn, and the request is dropped rather than
            // queued.
            if (hit.transform.GetComponent<Railcar>())
            {
                posChecked = true;
                break;
            }
        }

        if (!posChecked)
        {
            rotateTrigger.SetValue(true);
        }
    }

    public void RotateValue()
    {
        // Example: DownLeft is 3, so 4 reaches the count of 4 and wraps to UpLeft.
        int currentTypeInt = (int)currentType + 1;
        int typeCount = System.Enum.GetValues(typeof(EDefaultType)).Length;
        if (currentTypeInt >= typeCount)
            currentTypeInt = 0;
        currentType = (EDefaultType)currentTypeInt;

        rail.hasUpRail = currentType == EDefaultType.UpLeft || currentType == EDefaultType.UpRight;
        rail.hasDownRail = currentType == EDefaultType.DownLeft || currentType == EDefaultType.DownRight;
        rail.hasLeftRail = currentType == EDefaultType.UpLeft || currentType == EDefaultType.DownLeft;
        rail.hasRightRail = currentType == EDefaultType.UpRight || currentType == EDefaultType.DownRight;
    }
}
