using System.Collections.Generic;

/// <summary>
/// Askard's catch in the chapter 1 ending: the effect holds each phase until the cut scene calls
/// NextStep — BEGIN (waiting), CATCH, DRAIN, then END, which plays once and exits.
/// </summary>
public class SpriteFxAnimation_AskardCatchFx : SpriteFxAnimation
{
    private int step;

    protected override void OnBind()
    {
        step = 0;
    }

    /// <summary>Moves the effect to its next phase.</summary>
    public void NextStep()
    {
        step++;
    }

    public override List<FSMTransitionMetadata> GetTransitions()
    {
        return new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("BEGIN", "CATCH", () => step >= 1, false),
            new FSMTransitionMetadata("CATCH", "DRAIN", () => step >= 2, false),
            new FSMTransitionMetadata("DRAIN", "END", () => step >= 3, false),
            new FSMTransitionMetadata("END", FSMTransitionMetadata.ExitState, () => true, true)
        };
    }
}
