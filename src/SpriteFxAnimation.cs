using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives a SpriteFx its own animation transitions in place of the default IDLE-to-EXIT (set as
/// the effect's overrideAnimationTransition). Bound to its effect each time it spawns.
/// </summary>
public abstract class SpriteFxAnimation : MonoBehaviour
{
    public SpriteFx FX { get; private set; }

    public void Bind(SpriteFx fx)
    {
        FX = fx;
        OnBind();
    }

    /// <summary>Resets the per-spawn state.</summary>
    protected abstract void OnBind();

    public abstract List<FSMTransitionMetadata> GetTransitions();
}
