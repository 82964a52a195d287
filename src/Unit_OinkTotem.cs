/*
 * A unit that, when Attack is called, shows warning lines on clients in evenly spaced fixed
 * directions. Once the warning delay runs out, it fires one projectile per direction on the
 * server, with sound and effects on clients. Start builds the direction list from bulletCount,
 * Attack arms a timer and sets IsAttacking, and Update polls that timer and performs a single
 * volley. Death and action cancellation both call DespawnAllBullet.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class Unit_OinkTotem : UnitAvatar
{
    public Transform firePoint;//불 발사할 파이어포인트
    public GameObject bulletPrefab;//불 발사체
    public GameObject dustFxPrefab;
    public GameObject fireFxPrefab;
    public StudioEventEmitter fireSoundEvent;

    public float attackWarningTime = 0.5f;
    public int bulletCount = 4;

    /// <summary>
    /// Filled once in Start with one direction per bullet. Both the warning lines and the volley
    /// iterate this list, so they match in count and direction.
    /// </summary>
    List<Vector3> bulletFireDirList = new List<Vector3>();

    /// <summary>
    /// 불꽃 발사할 때 딜레이
    /// </summary>
    Timer bulletFireTimer = new Timer(0.5f);

    /// <summary>
    /// 불꽃 발사 시작했는지
    /// </summary>
    public bool IsAttacking { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        initializeTransitionOnStart = false;

        OnDie += OnUnitDie;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnDie -= OnUnitDie;
    }

    /// <summary>
    /// 죽으면 소환한 불꽃들 삭제
    /// </summary>
    void OnUnitDie(DamageInstance diedFrom)
    {
        DespawnAllBullet();
    }

    protected override void Start()
    {
        base.Start();

        // Directions are evenly spaced around the circle: with bulletCount 3, singleAngle is 120
        // and the directions sit at 0, 120 and 240 degrees. With bulletCount 0 the division gives
        // infinity, but the loop never runs and the list stays empty.
        float singleAngle = 360f / bulletCount;

        for (int i = 0; i < bulletCount; i++)
        {
            //4방향이면 0, 90, 180, 270도에 불꽃 발사
            Vector3 fireDir = BratavexUtility.GetVector3FromAngle(singleAngle * i);

            bulletFireDirList.Add(fireDir);
        }
    }

    /// <summary>
    /// 일부 조건을 제외하고 현재 유닛이 하고 있는 조작 무시
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        DespawnAllBullet();
    }

    protected override void Update()
    {
        base.Update();

        if(IsAttacking)
        {
            // The volley happens only when the timer reports completion, and just once per Attack
            // call, because IsAttacking is cleared right after.
            if(bulletFireTimer.Update(Time.deltaTime))
            {
                if(isServer)
                {
                    FireBullet();
                }

                RpcFireBullet();

                IsAttacking = false;
            }
        }
    }

    #region Attack
    public void Attack()
    {
        IsAttacking = true;
        // Setting the duration to attackWarningTime and the ratio back to 0 restarts the
        // countdown, so the volley lines up with the warning lines, which use the same duration.
        bulletFireTimer.time = attackWarningTime;
        bulletFireTimer.Ratio = 0f;

        RpcCreateWarningLine();
    }

    [ClientRpc]
    void RpcCreateWarningLine()
    {
        //클라이언트에서 불꽃 발사하기 전 경고 Aoe 표시 (이건 로컬이어도 상관없음)
        foreach (Vector3 bulletFireDir in bulletFireDirList)
        {
            AOEWarningFactory.CreateAoe_RangeAttackLine(firePoint.position, firePoint.position + bulletFireDir.normalized * 3f, AOEWarningFactory.HostileWarningColor, attackWarningTime);
        }
    }

    void FireBullet()
    {
        Vector3 lookingDir = (Vector3)CurrentLookingPosition - transform.position;

        foreach (Vector3 bulletFireDir in bulletFireDirList)
        {
            // Each destination lies along a fixed direction, scaled by the distance to the current
            // looking position, so aiming changes range but never direction. Spawn points sit 0.5
            // along each normalized direction from the fire point.
            Vector3 actualBulletDestination = firePoint.position + bulletFireDir * lookingDir.magnitude;

            Bullet.Pool.Spawn(bulletPrefab, firePoint.position + bulletFireDir.normalized * 0.5f, false,
                EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25,
                1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.25f, firePoint.position + bulletFireDir.normalized * 0.5f, actualBulletDestination);
        }
    }

    [ClientRpc]
    void RpcFireBullet()
    {
        if (fireSoundEvent)
        {
            fireSoundEvent.Play();
        }

        if(fireFxPrefab)
        {
            SpriteFx.Pool.Spawn(fireFxPrefab, transform.position + Vector3.down * 0.0001f);
        }
    }
    #endregion

    public void CreateFx()
    {
        if (dustFxPrefab)
        {
            SpriteFx.Pool.Spawn(dustFxPrefab, transform.position + Vector3.down * 0.0001f);
        }
    }
}
