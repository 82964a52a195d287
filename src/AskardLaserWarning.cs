/*
 * Keeps a warning sight on a target at a fixed offset every frame, rotated in 90° steps by idx
 * from Initialize (idx 2 gives 180°). Fire sets the trigger checked by the animator's IDLE to FIRE
 * transition, and the object destroys itself once the target becomes null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Askard 행성의 레이저공격 주인공이 피격당하기전 노란 경고 조준선
/// </summary>
public class AskardLaserWarning : MonoBehaviour
{
    public Animator2D_SpriteRenderer animator;
    public Trigger fireTrigger = new Trigger(false);
    public Vector3 targetOffset = new Vector3(0, 0.5f, 0);
    Transform target;

    private void Start()
    {
        animator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "FIRE", new FSMTransitionCriteria(() => fireTrigger.IsTriggered()), false)
        });
    }

    public void Fire()
    {
        fireTrigger.SetValue(true);
    }

    public void TurnOff()
    {
        Destroy(gameObject);
    }

    public void Initialize(Transform target, int idx)
    {
        this.target             = target;
        transform.eulerAngles   = new Vector3(0, 0, 90f * idx);
    }

    private void Update()
    {
        if(target != null)
        {
            transform.position = target.position + targetOffset;
        }
        else
        {
            TurnOff();
        }
    }
}
