/*
 * When the bullet starts on a client, each listed animator gets its transitions. GetTransition is
 * the hook that subclasses extend; this base returns an empty list.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

[RequireComponent(typeof(Bullet))]
public class BulletAnimationTransionController : NetworkBehaviour
{
    public List<Animator2D_Basic> animators = new List<Animator2D_Basic>();

    public Bullet Bullet { get; private set; }

    private void Awake()
    {
        Bullet = GetComponent<Bullet>();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        foreach (var animator in animators)
        {
            animator.SetTransition(GetTransition(animator));
        }
    }

    protected virtual List<FSMTransitionMetadata> GetTransition(Animator2D_Basic animator)
    {
        return new List<FSMTransitionMetadata>();
    }
}
