/*
 * Implements a networked destructible prop. The server applies damage, tracks HP and replicates
 * the broken flag. After a break it spawns seeded item drops and per-player experience orbs, while
 * client RPCs play hit feedback, break effects, sound and debris. Start gives each animator an
 * IDLE to BROKEN transition that watches IsBroken, so setting NetworkIsBroken on the server drives
 * the animation on every client. On a lethal hit, ApplyDamage changes sorting, marks the prop
 * broken, calls RpcBreak, records the break in the run save, drops loot and raises OnBreak. Once
 * broken, the server destroys the object after destroyTimer elapses if destroyOnBroken is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Steamworks;
using Mirror;
using System.Linq;
using FMODUnity;

#pragma warning disable 649

public class BreakableProp : CombatBehaviour, IRandomID
{
    // Parameters ============================================================
    // Info
    public PropEntity.PropType propType;

    [Header("HP")]
    public float hp = 50f;
    /// <summary>
    /// When true, ApplyDamage rejects with Fail_Block any hit whose elemental type differs from
    /// elementalType.
    /// </summary>
    [SyncVar] public bool isBreakableByElemental;
    [SyncVar] public EDamageElementalType elementalType;

    public float MaxHP
    {
        get => maxHp;
        private set => maxHp = value;
    }
    /// <summary>
    /// Fraction of health left, e.g. maxHp 50 and hp 20 give 0.4. It can drop below zero, since a
    /// 60 damage hit on 50 hp leaves -10 and a ratio of -0.2.
    /// </summary>
    public float HPRatio => hp / MaxHP;

    private float maxHp;

    /// <summary>
    /// Called on the server; the RPC runs on each client and hides that client's own HP bar.
    /// </summary>
    public void TurnOffHPBar()
    {
        RpcTurnOffHPbar();
    }
    /// <summary>
    /// Runs RpcTurnOnHPbar on the clients, which refreshes the bar's displayed value.
    /// </summary>
    public void TurnOnHPBar()
    {
        RpcTurnOnHPbar();
    }

    public bool hasHPBar;
    /// <summary>
    /// Created per client in Start only when hasHPBar is set. It is parented under the world UI
    /// root rather than the prop, so OnDestroy has to destroy it separately.
    /// </summary>
    private UI_PropHPBar HPBar;

    [Header("Animator")]
    public Animator2D_Basic animator;
    public UnityEngine.Rendering.SortingGroup sortingGroup;
    /// <summary>
    /// Sorting order and layer that ApplyDamage applies to renderers when hp reaches zero.
    /// </summary>
    public int brokenStateSortingOrder = 0;
    public List<Animator2D_Basic> subAnimator = new List<Animator2D_Basic>();
    public string brokenStateSortingLayer = "Default";

    [Header("Light")]
    public GameObject connectedLight;

    [Header("Hit & Break")]
    [SyncVar] public bool IsBroken;
    /// <summary>
    /// Server code sets the broken flag through this property, which calls the SyncVar setter so
    /// clients receive the new value and their IDLE to BROKEN transition fires.
    /// </summary>
    public bool NetworkIsBroken { get => IsBroken; set => GeneratedSyncVarSetter(value, ref IsBroken, 4uL, null); }
    public GameObject breakFxPrefab;
    public StudioEventEmitter breakSoundEvent;
    /// <summary>
    /// Pre-placed fragment objects. A break activates them and moves them to the prop's parent, so
    /// they remain after the prop is destroyed.
    /// </summary>
    public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();
    public bool createBreakFxOnCenterPos = true;
    public GameObject brokenObjectPrefab;
    /// <summary>
    /// When set, RpcBreak disables connectCollider, so connectCollider must then be assigned.
    /// </summary>
    public bool turnOffColliderOnBroken = false;
    public bool destroyOnBroken = true;
    public Collider2D connectCollider;

    /// <summary>
    /// Constructed with 2 seconds. Once the prop is broken, the server advances it each frame and
    /// destroys the networked object when it reports true.
    /// </summary>
    protected Timer destroyTimer = new Timer(2f);

    [Header("Camera Shake On Hit")]
    public bool shakeCameraOnHit;

    [Header("Random Item")]
    public DropItemData[] droppableItems = new DropItemData[0];

    [Header("Exp")]
    public int exp;

    [Serializable]
    public struct DropItemData
    {
        public ItemEntity entity;
        public int quantity;
    }

    [Header("External Force")]
    public Vector3 externalForce = Vector3.zero;
    /// <summary>
    /// Rate of decay per second, e.g. a force of magnitude 10 falls to zero after 0.5 seconds of
    /// Update.
    /// </summary>
    public float ExternalForceDrag { get; } = 20f;

    // =======================================================================

    // Properties ============================================================
    public TopdownActorRenderingMetadata TopdownActor { get; private set; }
    public TopdownRigidbody TopdownRigidbody { get; private set; }

    // =======================================================================

    // Events ================================================================
    public event Action<BreakableProp> OnBreak;
    public event Action OnBreak_ClientSide;
    public event Action<DamageInstance> OnDamaged;
    // =======================================================================


    public string id = "";

    /// <summary>
    /// When false, a hit from a Bullet still damages the prop but returns Fail_Pass instead of
    /// Success.
    /// </summary>
    public bool isBlockProjectile = true;

    /// <summary>
    /// Guards DropEXP so a prop grants experience at most once.
    /// </summary>
    private bool isEXPAlreadyDropped;

    /// <summary>
    /// Seed for loot rolls, set through IRandomID before spawning. The same seed picks the same
    /// drop entry and the same item seeds.
    /// </summary>
    private int randomID;
    public int RandomID => randomID;

    // Methods ===============================================================
    protected override void Awake()
    {
        base.Awake();

        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        TopdownRigidbody = GetComponent<TopdownRigidbody>();

        // Captures the inspector hp as the maximum before any damage, which HPRatio relies on.
        maxHp = hp;
    }
    protected override void Start()
    {
        base.Start();

        // The bar is created hidden. RpcApplyDamage refreshes it on hits and RpcBreak hides it.
        if(hasHPBar)
        {
            var onWorld = UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform;
            HPBar = Instantiate(CombatManager.Instance.propHpBarPrefab, transform.position, Quaternion.identity, onWorld);
            HPBar.SetTarget(this);

            HPBar.gameObject.SetActive(false);
        }

        if (animator)
        {
            // Each animator, main and sub, gets its own transition list built from GetTransition.
            animator.SetTransition(GetTransition());
        }
        foreach (var sub in subAnimator)
        {
            sub.SetTransition(GetTransition());
        }
    }
    /// <summary>
    /// Override this to add transitions. The base list moves from IDLE to BROKEN once IsBroken is
    /// true.
    /// </summary>
    protected virtual List<FSMTransitionMetadata> GetTransition()
    {
        List<FSMTransitionMetadata> transition = new List<FSMTransitionMetadata>();

        transition.Add(new FSMTransitionMetadata("IDLE", "BROKEN", new FSMTransitionCriteria(() =>
        {
            return IsBroken;
        }), false));        

        return transition;
    }
    protected override void Update()
    {
        base.Update();

        // Movement and destruction run only on the server; clients see the results through network
        // sync.
        if (isServer)
        {
            if (TopdownRigidbody != null)
            {
                // Knockback decays linearly toward zero at ExternalForceDrag per second and is
                // applied as a per-frame displacement.
                externalForce = Vector3.MoveTowards(externalForce, Vector3.zero, ExternalForceDrag * Time.deltaTime);
                TopdownRigidbody.RequestMove(externalForce * Time.deltaTime);
            }

            if (IsBroken)
            {
                if(destroyOnBroken == true)
                {
                    if(destroyTimer.Update(Time.deltaTime) == true)
                    {
                        NetworkServer.Destroy(gameObject);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Hides this client's HP bar whenever the prop is disabled, since the bar does not live under
    /// the prop.
    /// </summary>
    protected void OnDisable()
    {
        if(HPBar)
        {
            HPBar.gameObject.SetActive(false);
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (HPBar)
        {
            Destroy(HPBar.gameObject);
            HPBar = null;
        }
    }
    /// <summary>
    /// Returns Fail_Absolute on clients or when already broken, and Fail_Block on an elemental
    /// mismatch. It returns Fail_Pass for Bullet hits when projectiles aren't blocked, and Success
    /// otherwise.
    /// </summary>
    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        if (!isServer)
        {
            return EApplyDamageResult.Fail_Absolute;
        }

        if (IsBroken)
        {
            return EApplyDamageResult.Fail_Absolute;
        }
        if (isBreakableByElemental && !instance.IsSameElementalType(elementalType))
        {
            return EApplyDamageResult.Fail_Block;
        }

        // Each accepted hit removes at least 1 HP, e.g. a 0.3 damage hit removes 1.
        hp -= Mathf.Clamp(instance.damage, 1, float.PositiveInfinity);

        instance.damageResult = (int)instance.damage;

        // A nonzero push replaces the current externalForce rather than adding to it; Update then
        // decays it.
        if (Mathf.Abs(instance.externalForcePower) > float.Epsilon)
        {
            externalForce = instance.direction * instance.externalForcePower;
        }

        // On every accepted hit, lethal or not, clients refresh the HP bar and shake the camera if
        // shakeCameraOnHit is set.
        RpcApplyDamage();

        OnDamaged?.Invoke(instance);

        if (hp <= 0)
        {
            // A SortingGroup controls its children's order, so when one exists only it is changed.
            // Otherwise the main animator's sprite renderers are changed directly.
            if (sortingGroup != null)
            {
                sortingGroup.sortingLayerName = brokenStateSortingLayer;
                sortingGroup.sortingOrder = brokenStateSortingOrder;
            }
            else if (animator != null)
            {
                if (animator is Animator2D_SpriteRenderer asr)
                {
                    asr.spriteRenderer.sortingLayerName = brokenStateSortingLayer;
                    asr.spriteRenderer.sortingOrder = brokenStateSortingOrder;

                }
                else if (animator is Animator2D_MultipleSpriteRenderer amsr)
                {
                    foreach (var multipleSR in amsr.spriteRenderers)
                    {
                        multipleSR.sortingLayerName = brokenStateSortingLayer;
                        multipleSR.sortingOrder = brokenStateSortingOrder;
                    }
                }
            }
            foreach (var subAnim in subAnimator)
            {
                if (subAnim is Animator2D_SpriteRenderer subAsr)
                {
                    subAsr.spriteRenderer.sortingLayerName = brokenStateSortingLayer;

                }
                else if (subAnim is Animator2D_MultipleSpriteRenderer amsr)
                {
                    foreach (var multipleSR in amsr.spriteRenderers)
                    {
                        multipleSR.sortingLayerName = brokenStateSortingLayer;
                        multipleSR.sortingOrder = brokenStateSortingOrder;
                    }
                }
            }
            // The broken flag is replicated before RpcBreak, and the early return above makes any
            // later hit fail.
            NetworkIsBroken = true;

            RpcBreak();

            if(id != "")
            {
                int previousBroken = SaveManager.CurrentRun.GetInt(id + "_BROKEN");
                SaveManager.CurrentRun.SetInt(id + "_BROKEN", previousBroken + 1);
            }

            if (droppableItems.Length > 0)
            {
                // The generator is seeded with RandomID, so the same seed always yields the same
                // entry index and the same item seeds.
                var rng = new System.Random(RandomID);

                var itemData = droppableItems.SafeRandomAccess(rng.Next(0, droppableItems.Length));
                // Spawns quantity separate items of count 1, parented to the prop's parent so they
                // outlive the prop.
                for(int i = 0; i < itemData.quantity; i++)
                {
                    var item = Instantiate(Resources.Load<GameObject>("LootableItem"), transform.position, Quaternion.identity, transform.parent);
                    item.GetComponent<Item>().Initialize(rng.Next(), itemData.entity.id, 1);
                    NetworkServer.Spawn(item);
                }
            }

            if(exp > 0)
            {
                DropEXP(exp);
            }

            OnBreak?.Invoke(this);

            // If the attacker is a UnitAvatar, it is told about the break along with the killing
            // hit.
            if (instance.origin)
            {
                if (instance.origin is UnitAvatar unitAvatar)
                {
                    unitAvatar.OnBreakProp?.Invoke(this, instance);
                }
            }
        }

        // Base handling runs for every hit that got past the early returns, after any break logic.
        base.ApplyDamage(instance);

        if (isBlockProjectile == false && instance.damageObject != null && instance.damageObject.TryGetComponent<Bullet>(out var bullet))
        {
            return EApplyDamageResult.Fail_Pass;
        }

        return EApplyDamageResult.Success;
    }

    /// <summary>
    /// Runs only on the server and only once per prop. For each connection it spawns orbs bound to
    /// that player's avatar, or to none, scaled by the EXPDrop stat as a percentage. Example: exp
    /// 250 with EXPDrop 20 gives 250 + 50 = 300, split into three full orbs. Without a bonus, 250
    /// splits into 100, 100 and a mini orb of 50.
    /// </summary>
    public void DropEXP(int exp)
    {
        if (!isServer)
        {
            return;
        }
        if (isEXPAlreadyDropped == true)
        {
            return;
        }
        isEXPAlreadyDropped = true;

        var normalExpPrefab = Resources.Load<GameObject>("Exp");
        var miniExpPrefab = Resources.Load<GameObject>("ExpMini");

        foreach (var kv in NetworkServer.connections)
        {
            var quantity = exp;

            UnitAvatar target = null;
            if (kv.Value.identity)
            {
                target = kv.Value.identity.GetComponent<UnitAvatar>();
            }

            if (target)
            {
                // The bonus is truncated to an int, e.g. exp 7 at 10 percent adds (int)0.7, which
                // is 0.
                quantity += (int)(quantity * (target.GetCustomStat(ECustomStat.EXPDrop) / 100f));
            }
            // Splits the total into chunks of 100, and any remainder below 100 uses the mini
            // prefab.
            for (int i = quantity; i > 0; i -= 100)
            {
                int expAmount = Mathf.Min(i, 100);

                var prefab = expAmount < 100 ? miniExpPrefab : normalExpPrefab;
                var pos = transform.position;
                pos.z = 0f;

                var expObject = Instantiate(prefab, pos, Quaternion.identity);
                var expComp = expObject.GetComponent<Exp>();

                expComp.target = target;
                expComp.amount = expAmount;

                // Ownership goes to the target player's object when one exists. The orb then gets
                // a random push in direction and strength.
                NetworkServer.Spawn(expObject, target ? target.gameObject : null);
                expComp.AddPhysicalForce(UnityEngine.Random.insideUnitCircle * 3f, UnityEngine.Random.Range(3f, 5f));
            }
        }
    }

    [ClientRpc]
    void RpcApplyDamage()
    {
        if(HPBar)
        {
            HPBar.UpdateHPValue();
        }

        if (shakeCameraOnHit == true)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.5f / 8, 0.25f / 8), 0.25f / 2, 1f);
        }

    }
    [ClientRpc]
    void RpcTurnOffHPbar()
    {
        if (HPBar)
        {
            HPBar.gameObject.SetActive(false);
        }
    }
    [ClientRpc]
    void RpcTurnOnHPbar()
    {
        if (HPBar)
        {
            HPBar.UpdateHPValue();
        }
    }
    /// <summary>
    /// Runs on each client after the server has marked the prop broken. It only plays local effects
    /// and spawns local debris, because hp and drops were already handled by ApplyDamage.
    /// </summary>
    [ClientRpc]
    protected virtual void RpcBreak()
    {
        if (turnOffColliderOnBroken)
        {
            connectCollider.enabled = false;
        }

        if (breakFxPrefab)
        {
            var fx = SpriteFx.Pool.Spawn(breakFxPrefab, transform.position);
            if (TopdownActor != null)
            {
                if (createBreakFxOnCenterPos)
                {
                    fx.SetBodyYPos(TopdownActor.CenterYPos);
                }
                else
                {
                    fx.SetBodyYPos(TopdownActor.YPos);
                }
            }
        }

        if (breakSoundEvent)
        {
            breakSoundEvent.Play();            
        }

        if(HPBar)
        {
            HPBar.gameObject.SetActive(false);
        }

        foreach (var fragment in breakFxFragments)
        {
            var comp = (Component)fragment;
            comp.transform.SetParent(transform.parent);
            comp.gameObject.SetActive(true);
        }

        if (brokenObjectPrefab)
        {
            Transform parent = null;
            // Parents the debris to the first floor generator within 250 units on both axes. If
            // none is nearby, the debris stays at the scene root.
            foreach (var gen in FloorGenerator.FloorGenerators)
            {
                var diff = gen.transform.position - transform.position;
                if (Mathf.Abs(diff.x) <= 250 && Mathf.Abs(diff.y) <= 250)
                {
                    parent = gen.transform;
                    break;
                }
            }

            var broken = Instantiate(brokenObjectPrefab, transform.position, Quaternion.identity, parent);
        }

        if (connectedLight)
        {
            connectedLight.SetActive(false);
        }

        OnBreak_ClientSide?.Invoke();
    }

    /// <summary>
    /// Breaks the prop without damage. It sets hp to 0, replicates the broken flag, updates the
    /// save counter, releases fragments, drops items and raises OnBreak. Effects and sound play
    /// where this runs rather than through RpcBreak, and no experience is dropped.
    /// </summary>
    public virtual void BreakForce()
    {
        if (IsBroken)
        {
            return;
        }

        hp = 0;

        if(HPBar)
        {
            HPBar.UpdateHPValue();
        }

        NetworkIsBroken = true;

        if (breakFxPrefab)
        {
            var fx = SpriteFx.Pool.Spawn(breakFxPrefab, transform.position);
            if (TopdownActor != null)
            {
                if (createBreakFxOnCenterPos)
                {
                    fx.SetBodyYPos(TopdownActor.CenterYPos);
                }
                else
                {
                    fx.SetBodyYPos(TopdownActor.YPos);
                }
            }
        }
        if (breakSoundEvent)
        {
            breakSoundEvent.Play();
        }

        if (id != "")
        {
            int previousBroken = SaveManager.CurrentRun.GetInt(id + "_BROKEN");
            SaveManager.CurrentRun.SetInt(id + "_BROKEN", previousBroken + 1);
        }

        foreach (var fragment in breakFxFragments)
        {
            var comp = (Component)fragment;
            comp.transform.SetParent(transform.parent);
            comp.gameObject.SetActive(true);
        }

        if (droppableItems.Length > 0)
        {
            var rng = new System.Random(RandomID);

            var itemData = droppableItems.SafeRandomAccess(rng.Next(0, droppableItems.Length));
            for (int i = 0; i < itemData.quantity; i++)
            {
                var item = Instantiate(Resources.Load<GameObject>("LootableItem"), transform.position, Quaternion.identity, transform.parent);
                // Item instance IDs come from ItemDatabase.GenerateInstanceID using the seeded
                // generator.
                item.GetComponent<Item>().Initialize(ItemDatabase.GenerateInstanceID(rng), itemData.entity.id, 1);
                NetworkServer.Spawn(item);
            }
        }

        OnBreak?.Invoke(this);

        if(HPBar)
        {
            HPBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The spawner calls this before NetworkServer.Spawn, so loot rolls made later use this seed.
    /// </summary>
    public void SetRandomID(int id)
    {
        randomID = id;
    }
    // =======================================================================
}
