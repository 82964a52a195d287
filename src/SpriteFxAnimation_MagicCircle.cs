using System.Collections.Generic;

/// <summary>
/// Casting circle: BEGIN plays once, LOOP repeats until the caster sets EndRequest, then END plays
/// and the circle exits (and returns to its pool).
/// </summary>
public class SpriteFxAnimation_MagicCircle : SpriteFxAnimation
{
    public bool EndRequest { get; set; }

    protected override void OnBind()
    {
        EndRequest = false;
    }

    public override List<FSMTransitionMetadata> GetTransitions()
    {
        return new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("BEGIN", "LOOP", () => true, true),
            new FSMTransitionMetadata("BEGIN", "END", () => EndRequest, false),
            new FSMTransitionMetadata("LOOP", "END", () => EndRequest, false),
            new FSMTransitionMetadata("END", FSMTransitionMetadata.ExitState, () => true, true)
        };
    }
}
