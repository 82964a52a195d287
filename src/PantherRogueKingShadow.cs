/*
 * Drives a networked shadow of the panther rogue king that performs dagger and melee attacks. On
 * the server it first slides from its spawn point to targetPos, while clients leave a trail of
 * translucent silhouettes behind it. Each attack follows the same route: a server method stores
 * the attacking unit, a ClientRpc sets a trigger that moves the animator's state machine from IDLE
 * into that attack, and the Fire methods, which run on every instance, spawn bullets on the server
 * only and play sounds everywhere. The stored attacker field is shared by all attacks as the
 * bullet owner and damage source.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class PantherRogueKingShadow : NetworkBehaviour
{
    [SyncVar]
    public Unit_PantherRogueKing owner;
    /// <summary>
    /// Assigning through this property lets Mirror mark the SyncVar dirty so clients receive the
    /// owner.
    /// </summary>
    public Unit_PantherRogueKing Networkowner { get => owner; set => GeneratedSyncVarSetter(value, ref owner, 1uL, null); }

    public Vector3 startPos;
    public Vector3 targetPos;
    /// <summary>
    /// Progress of the entry slide, running from 0 to 1.
    /// </summary>
    private float time;
    public int shadowPhase; //0: going in, 1: idle

    public Animator2D_Basic animator;
    public SpriteRenderer spriteRenderer;

    [Header("Throw Dagger")] 
    public GameObject daggerBulletPrefab;
    /// <summary>
    /// Every attack method writes this field, not only ThrowDagger, and every Fire method uses it
    /// as bullet owner and damage source.
    /// </summary>
    private UnitAvatar throwDaggerParentServerside;
    private UnitAvatar throwDaggerTargetServerside;
    public EventReference throwDaggerSound;
    /// <summary>
    /// Set by the RPC on clients and read by the animator transition out of IDLE.
    /// </summary>
    public Trigger throwDaggerTriggerClientside = new Trigger();
    
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f), 0.75f);
    }

    /// <summary>
    /// Expires every 0.02 seconds on clients to drop one afterimage.
    /// </summary>
    public Timer silhouetteTimer = new Timer(0.02f);
    private RaycastHit2D[] hits = new RaycastHit2D[10];
    
    private void Start()
    {
        List<FSMTransitionMetadata> transitionList = new List<FSMTransitionMetadata>();
        // Each attack has two transitions: IDLE to the attack when its trigger is set, and back to
        // IDLE with an always-true criterion, and the final flag differs between the two
        // directions.
        transitionList.Add(new FSMTransitionMetadata("IDLE", "THROW_DAGGER", new FSMTransitionCriteria(throwDaggerTriggerClientside.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("THROW_DAGGER", "IDLE", new FSMTransitionCriteria(()=> true), true));
        
        transitionList.Add(new FSMTransitionMetadata("IDLE", "DAGGER_SPREAD", new FSMTransitionCriteria(daggerSpreadTriggerClientside.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("DAGGER_SPREAD", "IDLE", new FSMTransitionCriteria(()=> true), true));
        
        transitionList.Add(new FSMTransitionMetadata("IDLE", "MELEE_ATTACK", new FSMTransitionCriteria(meleeAttackTriggerClientside.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("MELEE_ATTACK", "IDLE", new FSMTransitionCriteria(()=> true), true));
        
        transitionList.Add(new FSMTransitionMetadata("IDLE", "RANDOM_DAGGER", new FSMTransitionCriteria(randomDaggerTriggerClientside.IsTriggered), false));
        transitionList.Add(new FSMTransitionMetadata("RANDOM_DAGGER", "IDLE", new FSMTransitionCriteria(()=> true), true));

        animator.SetTransition(transitionList);
    }

    private void Update()
    {
        if (isServer)
        {
            if (shadowPhase == 0)
            {
                // A rate of 3 makes the slide last about a third of a second, and clamping at 1
                // lands the shadow exactly on targetPos before it switches to the idle phase.
                time += Time.deltaTime * 3;
                if (time > 1)
                {
                    time = 1;
                    shadowPhase = 1;
                }

                // Vector3.Slerp treats both positions as vectors from the origin, so the path can
                // arc rather than run in a straight line.
                transform.position = Vector3.Slerp(startPos, targetPos, time);
            }
        }

        if (isClient && silhouetteTimer.Update(Time.deltaTime))
        {
            // Each afterimage copies the current sprite in half-transparent black, offset by a
            // small random amount sideways and upwards.
            SilhouetteFx.Pool.Spawn(transform.position + new Vector3(Random.Range(-0.1f, 0.1f), 0.001f + Random.Range(0, 0.1f))).SetSprite(spriteRenderer.sprite, new Color(0, 0, 0, 0.5f), transform.localScale, 0.8f);
        }
    }
    
    public override void OnStartServer()
    {
        base.OnStartServer();

        // The slide starts from wherever the object was spawned.
        startPos = transform.position;
    }
    
    [Server]
    public void ThrowDagger(UnitAvatar parent, UnitAvatar target)
    {

        throwDaggerParentServerside = parent;
        throwDaggerTargetServerside = target;
        
        RpcThrowDagger();
    }
    
    [ClientRpc]
    void RpcThrowDagger()
    {
        throwDaggerTriggerClientside.SetValue(true);
    }

    public void FireDaggerAnimation()
    {
        if (isServer)
        {
            // Both units were stored when the attack was ordered, so they are checked again before
            // the dagger is fired at two thirds of the parent's standard damage.
            if (throwDaggerParentServerside && throwDaggerTargetServerside)
            {
                Bullet.Pool.Spawn(daggerBulletPrefab, transform.position, false, EDamageFromType.None, null, throwDaggerParentServerside.RequestStandardDamage() * 0.6666f, 0, 2, throwDaggerParentServerside, throwDaggerParentServerside.GetHostileFactionLayers(), 0.4f, transform.position, throwDaggerTargetServerside.transform.position, null, null, 0, EDamageElementalType.Physical);
            }
        }
        
        
        // The sound plays on the server and on clients alike, since this method runs on both.
        if (throwDaggerSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(throwDaggerSound, transform.position);
        }
    }

    [Header("Dagger Spread")] 
    public GameObject daggerSpreadBulletPrefab;
    public EventReference daggerSpreadThrowSound;
    public Trigger daggerSpreadTriggerClientside = new Trigger();
    
    public void DaggerSpread(UnitAvatar parent)
    {
        throwDaggerParentServerside = parent;
        
        RpcDaggerSpread();
    }
    
    [ClientRpc]
    void RpcDaggerSpread()
    {
        daggerSpreadTriggerClientside.SetValue(true);
    }
    
    public void BeginDaggerSpreadAnimation()
    {
        // Four arc warnings at 0, 90, 180 and 270 degrees, each lasting 1 second, mark the
        // quadrants the spread will cover.
        for (float i = 0; i < 360; i += 90)
        {
            UI_AOEWarning_PantherArc newAoeWarning = UIManager.Pool.Spawn<UI_AOEWarning_PantherArc>(transform.position);
            newAoeWarning.transform.eulerAngles = new Vector3(0, 0, i);
            newAoeWarning.SetTime(1f);
            newAoeWarning.SetColor(AOEWarningFactory.HostileWarningColor);
        }
    }
    
    public void FireDaggerSpreadAnimation()
    {
        if (isServer)
        {
            StartCoroutine(DaggerSpreadCoroutine());
        }

        if (daggerSpreadThrowSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(daggerSpreadThrowSound, transform.position);
        }
    }

    private IEnumerator DaggerSpreadCoroutine()
    {
        // Two waves fire 0.02 seconds apart, and each wave throws 6 daggers per quadrant at 17.5,
        // 28.5, 39.5, 50.5, 61.5 and 72.5 degrees, giving 24 per wave and 48 in total.
        for (int i = 0; i < 2; i++)
        {
            for (float k = 0; k < 360; k += 90)
            {
                for (float j = 17.5f; j <= 72.5f; j += 11f)
                {
                    var direction = BratavexUtility.GetVector2FromAngle(k + j) * 3;
                    var bullet = Bullet.Pool.Spawn(daggerSpreadBulletPrefab, transform.position, false, EDamageFromType.None, null, throwDaggerParentServerside.RequestStandardDamage(), 25, 3, throwDaggerParentServerside, throwDaggerParentServerside.GetHostileFactionLayers(), 0.5f, transform.position, transform.position + (Vector3)direction, null, null, 0, EDamageElementalType.Physical);
                    // The first wave moves at 0.65 speed and the second at 1.0, so the second wave
                    // catches up toward the first as they travel.
                    bullet.speedScale = i * 0.35f + 0.65f;
                }
            }
            yield return new WaitForSeconds(0.02f);
        }
    }
    
    [Header("Melee Attack")]
    public bool meleeAttackMove = true;
    
    [Server]
    public void MeleeAttack(UnitAvatar parent, Vector2 direction)
    {
        throwDaggerParentServerside = parent;
        
        RpcMeleeAttack(direction);
    }

    private Vector2 meleeAttackDirection;

    public Trigger meleeAttackTriggerClientside = new Trigger();
    public float meleeAttackSpeed = 20;
    public Timer meleeAttackCollisionTimer = new Timer(0.06f);
    
    [ClientRpc]
    public void RpcMeleeAttack(Vector2 direction)
    {
        // Stored on each client from the RPC argument before the trigger starts the melee
        // animation.
        meleeAttackDirection = direction;
        meleeAttackTriggerClientside.SetValue(true);
    }

    public void FireMeleeAttackAnimation()
    {
        // The sprite shows only for the swing and is hidden again by EndMeleeAttackAnimation.
        spriteRenderer.enabled = true;
        if (isServer)
        {
            meleeAttackMove = true;
        }
    }

    public void EndMeleeAttackAnimation()
    {
        spriteRenderer.enabled = false;
    }

    public Trigger randomDaggerTriggerClientside = new Trigger();
    /// <summary>
    /// One list is handed to all five bullets of a volley and emptied when RandomDagger orders the
    /// next volley.
    /// </summary>
    private List<CombatBehaviour> sharedCB = new List<CombatBehaviour>();
    
    [Server]
    public void RandomDagger(UnitAvatar parent, Vector3 targetPosition)
    {
        throwDaggerParentServerside = parent;
        randomDaggerTargetPosition = targetPosition;
        sharedCB.Clear();
        RpcRandomDagger();

        var angle = BratavexUtility.GetAngle(targetPosition - transform.position);
        RpcCreateRandomDaggerWarning_(angle);
    }
    
    [ClientRpc]
    void RpcRandomDagger()
    {
        randomDaggerTriggerClientside.SetValue(true);
    }
    
    [ClientRpc]
    void RpcCreateRandomDaggerWarning_(float angle)
    {
        // Lines are drawn when there is no CombatManager or when it allows warnings for the owner;
        // the five lines at -40, -20, 0, 20 and 40 degrees around the aim, each 15 units long,
        // match the bullets fired later.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(Networkowner))
        {
            for (var i = -40f; i <= 40f; i += 20f)
            {
                AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + BratavexUtility.GetVector3FromAngle(angle + i) * 15, AOEWarningFactory.HostileWarningColor);
            }
        }
    }

    [Header("Random Dagger")] 
    public GameObject randomDaggerBulletPrefab;
    public Vector3 randomDaggerTargetPosition;
    public EventReference randomDaggerThrowSound;
    public void FireRandomDaggerAnimation()
    {
        if (isServer)
        {
            var angle = BratavexUtility.GetAngle(randomDaggerTargetPosition, transform.position);
            for (var i = -40f; i <= 40f; i += 20f)
            {
                var direction = (Vector2)BratavexUtility.GetVector2FromAngle(angle + i) * 3;
                var newBullet = Bullet.Pool.Spawn(randomDaggerBulletPrefab, transform.position, false, EDamageFromType.None, "", throwDaggerParentServerside.RequestStandardDamage() * 0.75f, 25, 3, throwDaggerParentServerside, throwDaggerParentServerside.GetHostileFactionLayers(), 0.5f, transform.position, transform.position + (Vector3)direction, sharedCB, null, 0, EDamageElementalType.Physical);
                // Each bullet gets a random speed scale between 0.9 and 1.0, and damage is 0.75 of
                // the parent's standard damage.
                newBullet.speedScale = Random.Range(0f, 0.1f) + 0.9f;
            }
        }
        
        if (randomDaggerThrowSound.IsNull == false)
        {
            RuntimeManager.PlayOneShot(randomDaggerThrowSound, transform.position);
        }
    }
}
