/*
 * Raises a gun, fires a timed burst of bullets from it and lowers it again, keeping the raised
 * state in a synced flag. Fire or Up sets isUp and calls downTimer.SetTimer(0). The server's
 * Update then ticks downTimer and clears isUp once it reports done. Start wires isUp and
 * fireTrigger, which a client RPC sets, into the animator's raise, loop, fire and lower states.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class LibraryGuardZigzagGun : NetworkBehaviour
{
    public Vector2 attackStartPos = new Vector2(0.5f, 0);
    public Vector2 attackDirection = Vector2.right;
    public GameObject zigzagBulletPrefab;
    [SyncVar]
    public bool isUp;
    public Animator2D_Basic animator2D;
    public Timer downTimer = new Timer(1);
    public Trigger fireTrigger = new Trigger();

    void Start()
    {

        // IDLE goes to UP when isUp is set, and both UP and FIRE fall back to UP_LOOP. UP_LOOP
        // leaves to FIRE on fireTrigger or to DOWN once isUp clears, so the fire clip only plays
        // while the gun is raised.
        animator2D.SetTransition(new List<FSMTransitionMetadata>(){
            new FSMTransitionMetadata("IDLE", "UP", new FSMTransitionCriteria(()=>
            {
                return isUp;
            }), false),
            new FSMTransitionMetadata("UP", "UP_LOOP", new FSMTransitionCriteria(()=>
            {
                return true;
            }), true),
            new FSMTransitionMetadata("UP_LOOP", "FIRE", new FSMTransitionCriteria(fireTrigger.IsTriggered), false),
            new FSMTransitionMetadata("FIRE", "UP_LOOP", new FSMTransitionCriteria(()=>
            {
                return true;
            }), true),
            new FSMTransitionMetadata("UP_LOOP", "DOWN", new FSMTransitionCriteria(()=>
            {
                return !isUp;
            }), false),
            new FSMTransitionMetadata("DOWN", "IDLE", new FSMTransitionCriteria(()=>
            {
                return true;
            }), true),
        });
    }

    void Update()
    {
        // Only the server counts down; clients see the result through the isUp SyncVar.
        if (isServer)
        {
            if (isUp)
            {
                if (downTimer.Update(Time.deltaTime))
                {
                    isUp = false;
                }
            }
        }
    }

    public void Up()
    {
        isUp = true;
        downTimer.SetTimer(0);
    }

    #region [Editor]
    public void OnDrawGizmos ()
    {
        Vector2 startPos = (Vector2)transform.position + attackStartPos;
        Gizmos.DrawLine(startPos, startPos + attackDirection * 20f);
    }
    #endregion

    /// <summary>
    /// Fire makes the same isUp and downTimer calls as Up, so each volley also raises the gun.
    /// </summary>
    public void Fire (UnitAvatar parent, long layer, float damage, int fireCount, List<CombatBehaviour> targetList)
    {
        isUp = true;
        downTimer.SetTimer(0);
        StartCoroutine(FireCoroutine(parent, layer, damage, fireCount, targetList));
        RpcFireAnimation();
    }

    IEnumerator FireCoroutine (UnitAvatar parent, long layer, float damage, int fireCount, List<CombatBehaviour> targetList)
    {
        int fireOrder = 0;
        // With fireCount 3, bullets spawn at 0, 0.1 and 0.2 seconds; a count of zero or less
        // spawns none.
        while (fireOrder < fireCount)
        {
            // The start point is read on each shot, so a moving gun fires from its current
            // position, aimed one attackDirection step ahead.
            Vector2 startPoint = (Vector2)gameObject.transform.position + attackStartPos;
            Bullet.Pool.Spawn(zigzagBulletPrefab, startPoint, false, EDamageFromType.DirectAttack, "ZigzagBullet", damage, 0, 0, parent, layer, 0, startPoint, startPoint + attackDirection, targetList);
            yield return new WaitForSeconds(0.1f);
            fireOrder++;
        }
        yield break;
    }

    [ClientRpc]
    public void RpcFireAnimation ()
    {
        fireTrigger.SetValue(true);
    }
}
