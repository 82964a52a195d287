/// <summary>
/// One transition of a sprite animator's state machine: from the entry state ("ANY" for every
/// state but the exit one) to the exit state ("EXIT" ends the animation and raises the animator's
/// onExit) when the criterion returns true. With leaveTrigger the criterion is only
/// asked once the entry state's animation has played to its end; that is the default.
/// </summary>
public class FSMTransitionMetadata
{
    public const string AnyState = "ANY";
    public const string ExitState = "EXIT";

    public string entry;
    public string exit;
    public FSMTransitionCriteria criteria;
    public bool waitForEnd;

    public FSMTransitionMetadata(string entry, string exit, FSMTransitionCriteria criteria, bool leaveTrigger = true)
    {
        this.entry = entry;
        this.exit = exit;
        this.criteria = criteria;
        waitForEnd = leaveTrigger;
    }

    /// <summary>True when this transition may leave the given state.</summary>
    public bool IsFrom(string state)
    {
        return entry == state || (entry == AnyState && exit != state);
    }
}
