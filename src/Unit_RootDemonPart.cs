using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// One root of the root demon. A root can only be hurt while its eye is open; with the eye closed
/// it is invulnerable. A root whose hp runs out is destroyed (and stays so). When its demon orders
/// an attack, thorns burst out of the ground under the target, inside the boss zone, and with the
/// hard pattern a second burst follows. trueDiePhase mirrors the demon's dying phase for the
/// animation.
/// </summary>
public class Unit_RootDemonPart : UnitAvatar
{
    [SyncVar] public Unit_RootDemon parent;
    [SyncVar] public bool hardPatternActivated;
    [SyncVar] public int trueDiePhase;
    [SyncVar] public bool isEyeOpened;
    [SyncVar] public bool isDestroyed;
    [SyncVar] public bool isAppeared;

    public Unit_RootDemon Networkparent { get => parent; set => parent = value; }
    public bool NetworkhardPatternActivated { get => hardPatternActivated; set => hardPatternActivated = value; }

    public bool IsEyeOpened => isEyeOpened;

    [Header("Attack")]
    public GameObject thornBulletPrefab;
    public float attackDelay = 0.6f;
    public float hardPatternFollowDelay = 0.5f;

    [Header("Appear")]
    public float appearTime = 1.2f;

    private Vector3 bossZoneBottomLeft;
    private Vector3 bossZoneTopRight;
    private bool hasBossZone;
    private bool invulnerableByClosedEye;

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> list = base.SetAnimationTransition();
        list.Add(new FSMTransitionMetadata("ANY", "DIE", new FSMTransitionCriteria(() => trueDiePhase > 0)));
        list.Add(new FSMTransitionMetadata("ANY", "DESTROYED", new FSMTransitionCriteria(() => isDestroyed && trueDiePhase == 0)));
        list.Add(new FSMTransitionMetadata("HIDDEN", "CLOSE", new FSMTransitionCriteria(() => isAppeared)));
        list.Add(new FSMTransitionMetadata("CLOSE", "OPEN", new FSMTransitionCriteria(() => isEyeOpened)));
        list.Add(new FSMTransitionMetadata("OPEN", "CLOSE", new FSMTransitionCriteria(() => !isEyeOpened)));
        return list;
    }

    [Server]
    public void SetBossZone(Vector3 bottomLeft, Vector3 topRight)
    {
        bossZoneBottomLeft = bottomLeft;
        bossZoneTopRight = topRight;
        hasBossZone = true;
    }

    [Server]
    public void CloseEye()
    {
        if (isDestroyed)
        {
            return;
        }
        isEyeOpened = false;
        if (!invulnerableByClosedEye)
        {
            invulnerableByClosedEye = true;
            StartInvulnerable();
        }
    }

    /// <summary>
    /// Opens the eye and makes the root vulnerable. immediately skips the opening look on clients.
    /// </summary>
    [Server]
    public void OpenEye(bool immediately)
    {
        if (isDestroyed)
        {
            return;
        }
        isEyeOpened = true;
        if (invulnerableByClosedEye)
        {
            invulnerableByClosedEye = false;
            StopInvulnerable();
        }
        RpcOpenEye(immediately);
    }

    [ClientRpc]
    private void RpcOpenEye(bool immediately)
    {
        if (immediately && TopdownActor && TopdownActor.animator)
        {
            TopdownActor.animator.SetEntryState();
        }
    }

    /// <summary>
    /// Every root, destroyed or not, opens its eye for the demon's death.
    /// </summary>
    [Server]
    public void OpenEye_DramaticDie()
    {
        isEyeOpened = true;
    }

    [Server]
    public void Attack(UnitAvatar target)
    {
        if (isDestroyed || !target)
        {
            return;
        }
        StartCoroutine(AttackCoroutine(target));
    }

    private IEnumerator AttackCoroutine(UnitAvatar target)
    {
        int bursts = hardPatternActivated ? 2 : 1;
        for (int i = 0; i < bursts && !isDestroyed && target; i++)
        {
            Vector3 position = ClampToBossZone(target.transform.position);
            yield return new WaitForSeconds(i == 0 ? attackDelay : hardPatternFollowDelay);
            if (thornBulletPrefab && !isDestroyed)
            {
                Bullet.Pool.Spawn(thornBulletPrefab, position, false, EDamageFromType.DirectAttack, "BasicAttack",
                    RequestStandardDamage(), 10, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, position, position);
            }
        }
    }

    private Vector3 ClampToBossZone(Vector3 position)
    {
        if (!hasBossZone)
        {
            return position;
        }
        position.x = Mathf.Clamp(position.x, bossZoneBottomLeft.x, bossZoneTopRight.x);
        position.y = Mathf.Clamp(position.y, bossZoneBottomLeft.y, bossZoneTopRight.y);
        return position;
    }

    [Server]
    public void Appear()
    {
        StartCoroutine(AppearCoroutine());
    }

    private IEnumerator AppearCoroutine()
    {
        yield return new WaitForSeconds(appearTime);
        isAppeared = true;
    }

    [Server]
    public void SkipAppear()
    {
        StopAllCoroutines();
        isAppeared = true;
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        isDestroyed = true;
        isEyeOpened = false;
        base.Die(hitLevel, diedFrom);
    }
}
