/*
 * Runs a fire-ball skill that puts eight balls in a ring around the caster and then fires them one
 * at a time as projectiles. The server holds the state. OnStartMagic fills the synced fireBallList
 * with eight direction vectors and fills a matching fireBallIndexList. Update waits out waitTimer,
 * picks one aim point and shuffles the firing order, then launches one ball per fireTimer tick and
 * removes it from both lists. Each change to fireBallList raises OnFireBallListChanged, which
 * shows one pooled dummy sprite per remaining ball. The client half of Update spins and widens the
 * ring so the sprites orbit the caster until they are fired.
 */
using Cysharp.Threading.Tasks;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkill_Ball : ActiveSkill
{
    /// <summary>
    /// Ring rotation in degrees, synced to clients; the client part of Update advances it through
    /// NetworkcurrentAngle.
    /// </summary>
    [SyncVar]
    public float currentAngle;
    public float NetworkcurrentAngle { get => currentAngle; set => currentAngle = value; }
    /// <summary>
    /// Spin speed in degrees per second at the start of a cast; the client eases it to zero over
    /// the one-second rotateTimer, so the ring starts fast and then stops.
    /// </summary>
    public float rotateSpeed = -200f;
    private float curRotateSpeed = 0f;
    public Timer rotateTimer = new Timer(1f, false, false);
    /// <summary>
    /// Unit direction of each unfired ball from the ring center. The count is how many balls
    /// remain, and an entry's position is the slot of the dummy sprite that draws it.
    /// </summary>
    public readonly SyncList<Vector2> fireBallList = new();

    public GameObject ballPrefab;
    /// <summary>
    /// Per-ball damage, set once in OnStartMagic and passed to every projectile of the cast.
    /// </summary>
    private float calculatedDamage;

    /// <summary>
    /// Aim direction used only when there is no caster to aim from.
    /// </summary>
    private Vector2 castDir = Vector2.zero;

    /// <summary>
    /// 0 while waitTimer runs, 1 while balls are being fired.
    /// </summary>
    [Header("Attack Phase")]
    public int attackPhase = 0;
    public Timer waitTimer = new Timer(1f, false, false);

    /// <summary>
    /// Builds a pool of 16 hidden dummy sprites as children; a cast fills its first eight slots.
    /// </summary>
    private void Awake()
    {
        fireBallList.Callback += OnFireBallListChanged;

        for (int i = 0; i < 16; i++)
        {
            var inst = Instantiate(dummyBallPrefab, transform);
            inst.gameObject.SetActive(false);
            dummyBallList.Add(inst);
        }
    }

    /// <summary>
    /// Reports the longest level table, so with these defaults the four-entry
    /// criticalChanceBonusByLevel gives 4 unless the base value is higher.
    /// </summary>
    public override int GetPossibleMaxLevel()
    {
        return Mathf.Max(base.GetPossibleMaxLevel()
            , defaultDamageByLevel.Length
            , damagePercentByLevel.Length
            , criticalChanceBonusByLevel.Length
            );
    }

    [Header("Damage")]
    public float[] defaultDamageByLevel = { 16f, 18f, 20f };
    public float[] damagePercentByLevel = { 150f, 160f, 170f };
    public int[] criticalChanceBonusByLevel = { 10, 16, 22, 30 };
    public string relatedDamage = "FireDamage";

    public string damageId = "Skill_FireBall";

    public float damageMultiplierByPower = 1f;

    /// <summary>
    /// Upper bound on the skill's life: in any phase, Despawn runs once this timer completes.
    /// </summary>
    private Timer durationTimer = new Timer(10f);

    /// <summary>
    /// One ball per 0.05 s, so the eight balls leave in about 0.4 s.
    /// </summary>
    private Timer fireTimer = new Timer(0.05f);
    /// <summary>
    /// Single aim point shared by every ball of the volley.
    /// </summary>
    private Vector2 fireTargetPos = Vector2.zero;

    [Header("Dummy Ball")]
    public List<SpriteRenderer> dummyBallList = new();
    public SpriteRenderer dummyBallPrefab;
    /// <summary>
    /// Radius grows from zero toward dummyBallRadius at dummyBallRadiusSpeed; with 1.5 and 3 it
    /// takes about half a second.
    /// </summary>
    private float curDummyBallRadius;
    public int staggeringLevel = 50;

    public float dummyBallRadius = 1.5f;
    public float dummyBallRadiusSpeed = 3f;

    /// <summary>
    /// Unsubscribes so that later list changes don't call back into this object, then destroys each
    /// dummy entry that still exists.
    /// </summary>
    private void OnDestroy()
    {
        fireBallList.Callback -= OnFireBallListChanged;

        foreach (var ball in dummyBallList)
        {
            if (ball)
                Destroy(ball);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (isServer)
        {
            if (attackPhase == 0)
            {
                if (waitTimer.Update(Time.deltaTime))
                {
                    attackPhase = 1;

                    if (NetworkCaster)
                    {
                        //최초 위치 조정.
                        var nearestTarget = PlayerInputController.SearchTargetNearestPoint(NetworkCaster, CastTargetPos, 5f);

                        //자동 조준
                        if (nearestTarget != null)
                        {
                            fireTargetPos = nearestTarget.transform.position;
                        }
                        //수동 조준
                        else
                        {
                            var casterPos = (Vector2)NetworkCaster.transform.position;
                            // With no target, aims 10 units from the caster toward where it is
                            // looking, so the range does not depend on cursor distance.
                            fireTargetPos = casterPos + (NetworkCaster.CurrentLookingPosition - casterPos).normalized * 10f;
                        }
                    }
                    else
                    {
                        // Without a caster, falls back to the stored cast start and direction.
                        fireTargetPos = (Vector2)CastStartPos + castDir * 10f;
                    }

                    // Shuffling makes the balls leave the ring in random order.
                    fireBallIndexList.Shuffle();
                }
            }
            else if (attackPhase == 1)
            {
                if (fireTimer.Update(Time.deltaTime))
                {
                    if (fireBallList.Count > 0)
                    {
                        // The front of the shuffled list names the remaining ball that fires next.
                        var index = fireBallIndexList[0];
                        // The ring is drawn raised by CastStartHeight, so it is lowered here and
                        // the height is passed to the projectile separately.
                        var startPosition = dummyBallList[index].transform.position - Vector3.up * CastStartHeight;
                        var isPlayer = NetworkCaster is PlayerAvatar;
                        // A missing or dead caster spawns nothing, but the ball is still removed
                        // below so the volley keeps draining.
                        if (NetworkCaster && !NetworkCaster.IsDead)
                        {
                            var bullet = Bullet.Pool.Spawn(ballPrefab, startPosition
                                , isPlayer
                                , EDamageFromType.Magic
                                , damageId
                                , calculatedDamage
                                , staggeringLevel
                                , 1f
                                , NetworkCaster
                                , NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic)
                                , CastStartHeight
                                , startPosition
                                , fireTargetPos
                                , null
                                , null
                                , 0f
                                , EDamageElementalType.Fire
                                );
                            // Adds this level's critical chance bonus on top of the projectile's
                            // own.
                            bullet.additionalCriticalChancePercent += criticalChanceBonusByLevel.SafeRandomAccess(Level);
                            this.OnCreateProjectile?.Invoke(bullet);
                        }

                        // Removing an entry shifts later ones down by one, so stored indices above
                        // it are decremented; for example, order [5, 2, 7] firing 5 becomes [2, 6]
                        // after the front is dropped.
                        fireBallList.RemoveAt(index);
                        for (int i = 0; i < fireBallIndexList.Count; i++)
                        {
                            if (fireBallIndexList[i] > index)
                                fireBallIndexList[i]--;
                        }
                        fireBallIndexList.RemoveAt(0);
                    }
                    else
                    {
                        // Once every ball has fired, the duration timer is set to 1000 before the
                        // check below, which is what calls Despawn.
                        durationTimer.SetTimer(1000);
                    }
                }
            }

            if (durationTimer.Update(Time.deltaTime))
            {
                Despawn();
            }
        }

        if (isClient)
        {
            // Speed eases linearly from rotateSpeed to zero as rotateTimer fills; at ratio 0.5
            // with -200 it is -100 degrees per second.
            curRotateSpeed = Mathf.Lerp(rotateSpeed, 0f, rotateTimer.Ratio);
            rotateTimer.AddTimer(Time.deltaTime);

            NetworkcurrentAngle = currentAngle + Time.deltaTime * curRotateSpeed;
            curDummyBallRadius = Mathf.MoveTowards(curDummyBallRadius, dummyBallRadius, Time.deltaTime * dummyBallRadiusSpeed);
            // Follows the caster at cast height; with no caster the ring is parked out of the way
            // at x = -200.
            transform.position = NetworkCaster ? NetworkCaster.transform.position + Vector3.up * CastStartHeight : new Vector3(-200f, 0f, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);

            // Slot i draws fireBallList[i]; the root rotation turns these local offsets, which
            // makes the balls orbit.
            for (var i = 0; i < fireBallList.Count; i++)
            {
                var ball = dummyBallList[i];
                if (ball)
                {
                    var localPosition = (Vector3)(fireBallList[i] * curDummyBallRadius);
                    ball.transform.localPosition = localPosition;
                }
            }
        }
    }

    /// <summary>
    /// Server-side firing order: positions into fireBallList, shuffled at launch and reindexed as
    /// balls are removed.
    /// </summary>
    private List<int> fireBallIndexList = new();
    /// <summary>
    /// Fills description keywords with the stat name and this level's base damage, scale percent
    /// and crit bonus.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        var statEntity = KeywordDatabase.GetEntity(relatedDamage);
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", statEntity.Name),
            new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("SCALE_DAMAGE", damagePercentByLevel.SafeRandomAccess(level).ToString()),
            new Loc.KeywordValue("CRIT", criticalChanceBonusByLevel.SafeRandomAccess(level).ToString()),
        };
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        if (isServer)
        {
            RpcSetStartPosition();
        }

        // Eight directions 45 degrees apart (0, 45, ..., 315) form a full ring; the index list
        // starts as 0 to 7 in order.
        const float angleInterval = 45;
        for (int i = 0; i < 8; i++)
        {
            fireBallList.Add(BratavexUtility.GetVector2FromAngle(angleInterval * i));
            fireBallIndexList.Add(i);
        }
        curRotateSpeed = rotateSpeed;

        // Stored for the no-caster fallback aim.
        castDir = (CastTargetPos - CastStartPos).normalized;

        // Base plus scaled stat, then the magic bonus, then MP skill damage, then power; for
        // example, 16 + 10 × 150 × 0.01 = 31, and a 20 % magic bonus gives 37.2.
        var damage = defaultDamageByLevel.SafeRandomAccess(Level) + NetworkCaster.GetCustomStat(relatedDamage) * damagePercentByLevel.SafeRandomAccess(Level) * 0.01f;
        damage += damage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        damage += damage * (MpSkillDamage * 0.01f);
        damage *= power;
        calculatedDamage = damage;
    }

    [ClientRpc]
    public void RpcSetStartPosition()
    {
        // Uses the same placement as the client part of Update, so the ring appears on the caster
        // from the first frame.
        this.transform.position = NetworkCaster ? NetworkCaster.transform.position + Vector3.up * CastStartHeight : new Vector3(-200f, 0f, 0f);
        this.transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);
    }

    public override string GetEffectString(bool calculateWithAP, float ap)
    {
        // DAMAGE is ap times damageMultiplierByPower; for example, ap 40 with 1.5 gives "60".
        string finalDamageString = (ap * damageMultiplierByPower).ToString();
        return Loc.Convert(base.GetEffectString(calculateWithAP, ap)
            , new Loc.KeywordValue("DAMAGE", finalDamageString)
        );
    }

    /// <summary>
    /// Rebuilds visibility from scratch on each list change: it hides all sprites and then shows
    /// one per remaining ball in slot order, so a removal hides the last slot while Update
    /// repositions the rest.
    /// </summary>
    private void OnFireBallListChanged(SyncList<Vector2>.Operation op, int itemIndex, Vector2 oldItem, Vector2 newItem)
    {
        //기존거는 다 없애준다.
        foreach (var ball in dummyBallList)
        {
            if (ball)
            {
                ball.gameObject.SetActive(false);
            }
        }

        //일단 점선 순서대로 배치하여 다 보이게 해준다.
        for (int i = 0; i < fireBallList.Count; i++)
        {
            var ball = dummyBallList[i];
            if (ball)
            {
                ball.gameObject.SetActive(true);

                // -1 leaves the sprite's color unchanged; only a player's cast seen through a
                // camera observer reads a visibility option.
                var transparency = -1;
                if (NetworkCaster && NetworkCaster is PlayerAvatar && GameCamera.Instance && GameCamera.Instance.Observer)
                {
                    // The observer's own casts read MyFX (default 0); anyone else's read
                    // PartyMemberFX (default 1).
                    if (GameCamera.Instance.Observer.netId != NetworkCaster.netId)
                        transparency = 0;
                    else
                        transparency = 1;

                    if (transparency == 0)
                    {
                        transparency = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
                    }
                    else if (transparency == 1)
                    {
                        transparency = OptionsBinding.Instance.Options.GetInt("MyFX", 0);
                    }
                }

                // Option values 1, 2 and 3 give alpha 0.5, 0.15 and 0; any other value keeps the
                // current color.
                switch (transparency)
                {
                    case 1:
                        ball.color = new Color(1f, 1f, 1f, 0.5f);
                        break;
                    case 2:
                        ball.color = new Color(1f, 1f, 1f, 0.15f);
                        break;
                    case 3:
                        ball.color = new Color(1f, 1f, 1f, 0f);
                        break;
                }
            }
        }
    }
}
