/*
 * Turns a destroy request into an explosion that grows outward in steps. The bullet stops and
 * hides its body, then on the server each interval advances one tier, one unit further out along
 * up, right, down and left. Tier 0 hits only the centre and triggers the start sound and camera
 * shake on clients. A tile at a checked point stops that arm for the rest of the blast. Each blast
 * point plays FX on clients and damages each target at most once per bomb, and once across a
 * shared target list when present. After 20 tiers the base destroy runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Mirror;
using Cysharp.Threading.Tasks;

public class BulletDestroyModule_Linebomb : BulletDestroyModule
{
    [Header("Line Explosion Generation")]
    public Timer explodeIntervalTimer = new Timer(0.2f);
    /// <summary>
    /// Targets this bomb has already hit. It is cleared in OnSpawn.
    /// </summary>
    private List<CombatBehaviour> sameHit = new List<CombatBehaviour>();
    /// <summary>
    /// check[i] becomes true once direction i reaches a tile. The indices match dir.
    /// </summary>
    private bool[] check = new bool[4];

    /// <summary>
    /// Holds 0 from the destroy request onward, counts up each interval, and is set to -1 once
    /// finished.
    /// </summary>
    private int currentExplodeTier;

    public StudioEventEmitter explodeStartSoundEvent;

    [Header("Each Explosion Element")]
    public GameObject explodeFxPrefab;
    public float explodeRadius = 0.6f;

    /// <summary>
    /// This static buffer is shared by every instance and caps each blast point at 4 colliders.
    /// </summary>
    private static RaycastHit2D[] rigidbodies = new RaycastHit2D[4];
    /// <summary>
    /// Unit steps for up, right, down and left, so tier n lies n units out.
    /// </summary>
    private static Vector2[] dir = new Vector2[] 
    {
        new Vector2(0,1),
        new Vector2(1,0),
        new Vector2(0,-1),
        new Vector2(-1,0)
    };

    /// <summary>
    /// Draws the blast circle one unit out in each of the four directions.
    /// </summary>
    private void OnDrawGizmos()
    {
        for(int i=0; i<3; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                Gizmos.DrawWireSphere((Vector2)transform.position + dir[j], explodeRadius);
            }
        }
    }

    private void Update()
    {
        if (!Bullet.isServer)
            return;

        // After tier 20 this stops Update from running the base destroy again.
        if (currentExplodeTier == -1)
            return;

        if (IsDestroyed && explodeIntervalTimer.Update(Time.deltaTime))
        {
            // A forced destroy still steps through all 20 tiers, but without sound, FX or damage.
            if(!forceDestroy)
            {
                if(currentExplodeTier == 0)
                {
                    RpcPlaySoundAndCameraShake(transform.position);
                }

                for(int i=0; i<4; i++)
                {
                    // At tier 0 every direction lands on the centre, so only the first direction
                    // runs, giving one hit and one FX.
                    if (currentExplodeTier == 0 && i > 0)
                        break;

                    if (check[i])
                        continue;

                    // At tier 3, the right arm checks the point 3 units to the right.
                    Vector2 checkPos = (Vector2)transform.position + dir[i] * currentExplodeTier;

                    // The tile check comes before damage, so the blocked point itself is not hit.
                    if (Physics2D.OverlapPoint(checkPos, CombatManager.TileLayerMask))
                    {
                        check[i] = true;
                    }
                    else
                    {
                        CheckExplodeCollision(checkPos);
                    }
                }
            }
           
            // The increment runs after the tier's checks. Going from 19 to 20 ends the sequence.
            if (++currentExplodeTier >= 20)
            {
                currentExplodeTier = -1;
                base.OnDestroyRequestReceived(forceDestroy);
            }
        }
    }

    public override void OnSpawn()
    {
        base.OnSpawn();

        // The body is shown again on spawn because OnDestroyRequestReceived hid it.
        Bullet.TopdownActor.bodyRenderer.enabled = true;
        sameHit.Clear();
        // Reopens all four arms for the next use.
        check = new bool[4];
    }

    /// <summary>
    /// Kept from the request so Update knows whether to deal damage.
    /// </summary>
    bool forceDestroy;
    public override void OnDestroyRequestReceived(bool forceDestroy)
    {
        this.forceDestroy = forceDestroy;

        MoveModule.CanMove = false;
        Bullet.TopdownActor.bodyRenderer.enabled = false;

        // The base destroy is not called here. Update calls it after the final tier.
        IsDestroyed = true;
        currentExplodeTier = 0;
        explodeIntervalTimer.SetTimer(99);
    }

    private void CheckExplodeCollision(Vector3 pos)
    {
        RpcExplodeFx(pos);

        // A zero-length cast in the default direction works as a circle overlap at the blast
        // point.
        int foundCount = Physics2D.CircleCastNonAlloc(pos, explodeRadius, default, rigidbodies, 0, CombatManager.Topdown1FLayerMask);

        for (int i = 0; i < foundCount; i++)
        {
            var hits = rigidbodies[i].transform.GetComponent<Hitbox>();

            if (hits)
            {
                CombatBehaviour hit = hits.GetCombatBehaviour(0);

                if (hit)
                {
                    // When a shared target list exists, any target already in it is skipped.
                    if(Bullet.SharedTarget == null || !Bullet.SharedTarget.Contains(hit))
                    {
                        if (!sameHit.Contains(hit))
                        {
                            DamageInstance damage = DamageInstance.GetDamage(Bullet.NetworkOwner, Bullet.damageId, rigidbodies[i].transform.position, Bullet.AttackableFactionLayers,
                                Bullet.Damage, EDamageType.Projectile, EDamageFromType.None, hit.transform.position - Bullet.transform.position, Bullet.StaggeringLevel, Bullet.ExternalForcePower);

                            hit.ApplyDamage(damage);
                            // Recording the hit prevents later tiers of this bomb from damaging it
                            // again.
                            sameHit.Add(hit);

                            if(Bullet.SharedTarget != null)
                                Bullet.SharedTarget.Add(hit);
                        }
                    }
                }
            }
        }
    }

    [ClientRpc]
    private void RpcExplodeFx(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(explodeFxPrefab, pos, null);
    }

    [ClientRpc]
    private void RpcPlaySoundAndCameraShake(Vector3 pos)
    {
        if (explodeStartSoundEvent)
        {
            explodeStartSoundEvent.Play();
        }

        GameCamera.Instance.targetTracker.CreateCameraShaking(pos, EShakeCameraType.Impact, 
            Vector2.one * 0.2f, 0.5f, 1);
    }
}
