/*
 * Runs a merchant unit that throws a randomly chosen weapon under server control. Attack sets
 * IsAttacking and uses RpcAttack to trigger the ATTACK animation state on clients.
 * Anim_SelectWeapon picks a weaponIndex from 1 to 6, and the synced hook shows the matching
 * sprite. Anim_Attack fires the matching bullet toward the look position and resets the index to
 * 0, which hides the sprite. Anim_EndAttack clears the attack flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Febucci.UI;
using FMODUnity;
using Mirror;

public class Unit_DuckMerchant : UnitAvatar
{
    [Header("Duck Merchant")]
    public SpriteRenderer weaponRenderer;
    public Sprite[] weaponSprites;
    /// <summary>
    /// 0 means no weapon is shown; values 1 and up choose entries shifted down by one in
    /// weaponSprites and bulletPrefab.
    /// </summary>
    [SyncVar(hook = nameof(HookWeaponIndex))]
    public int weaponIndex = 0;
    /// <summary>
    /// Setting through this property rather than the field is what marks the value for Mirror sync
    /// and runs HookWeaponIndex.
    /// </summary>
    public int NetworkweaponIndex { get => weaponIndex; set => GeneratedSyncVarSetter(value, ref weaponIndex, 1uL, HookWeaponIndex); }
    public GameObject[] bulletPrefab;
    public bool IsAttacking { get; private set; }

    private Trigger attackAnimationTrigger = new Trigger();

    public override List<FSMTransitionMetadata> SetAnimationTransition() {
        var result = base.SetAnimationTransition();
        result.Add(new FSMTransitionMetadata("IDLE", "MOVE",
            new FSMTransitionCriteria(() => IsAvailableMoveByInput), false)
        );

        result.Add(new FSMTransitionMetadata("MOVE", "IDLE",
            new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false)
        );

        result.Add(new FSMTransitionMetadata("IDLE", "ATTACK",
            new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false)
        );
        result.Add(new FSMTransitionMetadata("MOVE", "ATTACK",
            new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false)
        );

        result.Add(new FSMTransitionMetadata("ATTACK", "IDLE",
            new FSMTransitionCriteria(() => true), true)
        );

        return result;
    }

    public void Attack() {
        if (!isServer) {
            return;
        }

        if (IsAttacking) {
            return;
        }

        IsAttacking = true;
        RpcAttack();
    }

    public override void CancelCurrentAction() {
        base.CancelCurrentAction();
        if (IsAttacking) {
            IsAttacking = false;
        }

        // The index is reset even when no attack was running, so a cancel always hides the weapon
        // sprite.
        NetworkweaponIndex = 0;
    }

    protected override void OnRpcCancelCurrentAction() {
        base.OnRpcCancelCurrentAction();
        attackAnimationTrigger.SetValue(false);
    }

    [ClientRpc]
    public void RpcAttack() {
        attackAnimationTrigger.SetValue(true);
    }

    public void Anim_SelectWeapon() {
        if (!isServer) {
            return;
        }

        if (!IsAttacking) {
            return;
        }

        // The integer overload of Random.Range excludes its upper bound, so the result is 1
        // through 6.
        NetworkweaponIndex = UnityEngine.Random.Range(1, 7);
    }

    public void Anim_Attack() {
        if (!isServer) {
            return;
        }

        // The bullet starts at the weapon sprite's x but at the unit's own y.
        Vector3 pos = new Vector3(weaponRenderer.transform.position.x,
            transform.position.y, 0);

        Vector2 targetDir = CurrentLookingPosition - (Vector2)pos;
        float angle = BratavexUtility.GetAngle(targetDir);
        float distance = targetDir.magnitude;
        // Clamps the throw distance; a look position 20 units away lands the bullet target 15
        // along the angle, and one 2 units away lands it at 5.
        distance = Mathf.Clamp(distance, 5, 15f);
        // The bullet counts as coming from a player only when the leader is a PlayerAvatar.
        bool isFromPlayer = NetworkLeader != null && NetworkLeader is PlayerAvatar;
        Bullet.Pool.Spawn(bulletPrefab.SafeRandomAccess(weaponIndex - 1, ArrayExtensions.ERandomAccessType.Clamp), pos, isFromPlayer,
            EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 0, .5f, this,
            GetHostileFactionLayers(EDamageFromType.DirectAttack), weaponRenderer.transform.localPosition.y, pos,
            pos + BratavexUtility.GetVector3FromAngle(angle) * distance);

        NetworkweaponIndex = 0;
    }

    public void Anim_EndAttack() {
        // IsAttacking is only set by the server-only Attack, so on a pure client this returns
        // early.
        if (!IsAttacking) {
            return;
        }

        IsAttacking = false;
        NetworkweaponIndex = 0;
    }

    private void HookWeaponIndex(int oldValue, int newValue) {
        // Index 0 clears the sprite, so that case never reaches the shifted lookup below.
        if (newValue == 0) {
            weaponRenderer.sprite = null;
            return;
        }

        weaponRenderer.sprite = weaponSprites.SafeRandomAccess(newValue - 1, ArrayExtensions.ERandomAccessType.Clamp);
    }
}
