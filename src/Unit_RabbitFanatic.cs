/*
 * Drives a three-way projectile attack. The server's Attack locks movement, picks three random
 * angles and sends them to clients, which store them, draw a warning line along each and set the
 * attack trigger. The FireAnimation event then fires one shot per stored angle on the server and
 * records each projectile, so Die can remove them all. attackPhase goes from Ready in Attack to
 * EndOfAttack in FireAnimation, and back to None when EndAttackAnimation or a hit unlocks
 * movement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Mirror;
using Steamworks;
using FMODUnity;

public class Unit_RabbitFanatic : UnitAvatar
{
    public float aimErrorRadius = 0.6f;
    public NewWeaponFireData fireData;
    public Transform firePoint;

    public float bulletSpreadAngle = 20f;
    private float[] bulletAngles;
    
    #region Variables

    private Trigger attackAnimationTrigger = new Trigger();
    /// <summary>
    /// Grows with every shot and is emptied only by Die on the server.
    /// </summary>
    private List<ProjectileBase> projectileList = new List<ProjectileBase>();
    
    public bool IsAttacking { get; private set; }

    #endregion

    #region FSM

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> transitionList = base.SetAnimationTransition();
        
        transitionList.Add(new FSMTransitionMetadata("IDLE", "MOVE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput), false));
        transitionList.Add(new FSMTransitionMetadata("MOVE", "IDLE",
            new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false));
        transitionList.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
            new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
            new FSMTransitionCriteria(() => true), true));
        
        return transitionList;
    }

    #endregion
    
    #region 피격

    /// <summary>
    /// A hit ends any attack in progress and restores movement.
    /// </summary>
    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);
        
        EndAttackAnimation();
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);
        
        if (!isServer)
            return;
            
        // 서버라면..
        
        // 생성된 투사체 목록 돌면서 파괴.
        if (projectileList.Count > 0)
        {
            // Entries may already be destroyed, so null ones are skipped. A Bullet removes itself
            // with DestroySelf(true); any other projectile is despawned.
            foreach (ProjectileBase proj in projectileList)
            {
                if (proj != null)
                {
                    if (proj is Bullet bullet)
                    {
                        bullet.DestroySelf(true);
                    }
                    else
                    {
                        proj.Despawn();
                    }
                }
            }
        }
        projectileList.Clear();
    }

    #endregion
    
    #region 공격

    [Server]
    public void Attack()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_RabbitFanatic::Attack()' called when server was not active");
            return;
        }
        // Blocks a second attack until EndAttackAnimation or a hit clears IsAttacking.
        if (IsAttacking == true)
        {
            return;
        }
        
        IsAttacking = true;
        CanMove = false;
        
        // Three 60-degree sectors centred 120 degrees apart, rotated by defaultAngle, keep shots
        // at least 60 degrees apart. Example: defaultAngle 50 gives angles in 20–80, 140–200 and
        // 260–320.
        float defaultAngle = UnityEngine.Random.Range(0f, 120f);

        float[] angles = new[] { UnityEngine.Random.Range(-30f, 30f) + defaultAngle, UnityEngine.Random.Range(90f, 150f) + defaultAngle, UnityEngine.Random.Range(210f, 270f) + defaultAngle };

        RpcAttackAnimation(angles);
        attackPhase = EMonsterAttackPhase.Ready;
    }

    [ClientRpc]
    public void RpcAttackAnimation(float[] angles)
    {
        attackAnimationTrigger.SetValue(true);
        // FireAnimation reads these stored angles when it fires. Each warning line runs three
        // units from firePoint along one angle.
        bulletAngles = angles;
        
        if (bulletAngles != null)
        {
            for(int i = 0; i < bulletAngles.Length; i++)
                AOEWarningFactory.CreateAoe_RangeAttackLine(firePoint.position, firePoint.position + BratavexUtility.GetVector3FromAngle(bulletAngles[i]) * 3, AOEWarningFactory.HostileWarningColor, 0.5f);
        }
    }
    
    public void EndAttackAnimation()
    {
        if (IsAttacking == true)
        {
            IsAttacking = false;
            CanMove = true;
            attackPhase = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if (isServer && fireData != null)
        {
            // Only the distance to the randomly offset looking point is used; it sets how far each
            // shot travels along its fixed angle. Example: a point 4 units away with
            // aimErrorRadius 0.6 gives a range between 3.4 and 4.6.
            Vector3 bulletDirection = (Vector3)CurrentLookingPosition + (Vector3)(UnityEngine.Random.insideUnitCircle * aimErrorRadius) - firePoint.position;

            float magDistance = bulletDirection.magnitude;
            
            for(int i = 0; i < bulletAngles.Length; i++)
                fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, firePoint.position, firePoint.position + BratavexUtility.GetVector3FromAngle(bulletAngles[i]) * magDistance, TopdownActor.size.y * 0.5f, (idx, obj) =>
                {
                    projectileList.Add(obj);
                });
        }
        // Runs on every peer, even when no shot was fired.
        attackPhase = EMonsterAttackPhase.EndOfAttack;
    }
    #endregion

    public void CreateCastCircle()
    {
        // The circle is spawned 0.001 above the unit in y and parented to it, so it follows the
        // moving unit.
        var fx = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse), transform.position + new Vector3(0, 0.001f));
        fx.SetParent(transform);
        fx.SetBodyYPos(TopdownActor.CenterYPos);
        
        // When the fx has an override transition, it is cast to the magic circle animation and
        // EndRequest is set.
        if (fx.overrideAnimationTransition)
        {
            (fx.overrideAnimationTransition as SpriteFxAnimation_MagicCircle).EndRequest = true;
        }
    }
}
