/*
 * Shows the defeated mole boss. Appear enables the animator's object and spawns an appear effect
 * at this position. 2.2 seconds later it sets surrenderTrigger, which moves the animator from IDLE
 * to SURRENDER.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoleBossDead_Surrender : MonoBehaviour
{
    public Animator2D_Basic animator;
    Trigger surpriseTrigger = new Trigger();
    Trigger surrenderTrigger = new Trigger();
    public string unlockKey = "BOSS_MOLE";
    public AcquireDungeonStairKey keyPrefab;
    public GameObject appearFxPrefab;
    public Transform createKeyPoint;

    void Start()
    {
        animator.SetTransition(new List<FSMTransitionMetadata>(){
            new FSMTransitionMetadata("IDLE", "SURRENDER", new FSMTransitionCriteria(surrenderTrigger.IsTriggered), false),
        });
    }

    public void Appear ()
    {
        animator.gameObject.SetActive(true);
        SpriteFx.Pool.Spawn(appearFxPrefab, transform.position, null);
        StartCoroutine(AppearCoroutine());
    }

    IEnumerator AppearCoroutine ()
    {
        yield return new WaitForSeconds(2.2f);
        surrenderTrigger.SetValue(true);
        // The coroutine ends after this wait without doing anything further.
        yield return new WaitForSeconds(1.33f);
    }
}
