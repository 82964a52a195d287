/*
 * Base for bullet movement. Initialize must run first, since it sets Bullet and TopdownRigidbody.
 * SetMotionData then resets per-launch state. Each frame, Move applies delayed gravity and the
 * time, ground and pit destroy rules, then hands off to the OnMove override, which returns its hit
 * count. Movement is gated by canMoveCount, a synced counter that the CanMove setter raises or
 * lowers by one.
 */
using UnityEngine;
using Mirror;
using Cysharp.Threading.Tasks;

[DisallowMultipleComponent]
public class BulletMoveModule : NetworkBehaviour
{
    [Header("Destroy On Time")]
    public bool destroyOnTime;
    public float destroyTimerError; //적용될 시간 +- 만큼의 오차.
    /// <summary>
    /// Holds the inspector value captured in Initialize. Each launch randomizes around it, so the
    /// error does not pile up.
    /// </summary>
    float defaultDestroyTime;

    [Header("Destroy On Grounded")]
    public bool destroyOnGrounded;
    [Header("Destroy On PitFalling")]
    public bool destroyOnPitFalling;

    [Header("Delayed Falling")]
    public bool isFallingWithDelay = false;
    public Timer fallingDelayTimer = new Timer(1f);
    public float fallingGravityScale = 1f;
    bool delayFallingEnabled = false;


    /// <summary>
    /// CanMove is true only while this is above zero. SetMotionData resets it to 0, then subclasses
    /// set CanMove true to make it 1. Each later CanMove = false takes away one.
    /// </summary>
    [SyncVar(hook = nameof(OnCanMoveCountChanged))]
    public int canMoveCount = 0;

    /// <summary>
    /// Weaver-made setter of canMoveCount: stores the value and runs OnCanMoveCountChanged on a change.
    /// </summary>
    public int NetworkcanMoveCount
    {
        get { return canMoveCount; }
        set
        {
            int oldValue = canMoveCount;
            if (oldValue == value) return;
            canMoveCount = value;
            OnCanMoveCountChanged(oldValue, value);
        }
    }

    public Bullet Bullet { get; private set; } //속성이 투사체가 될 때까지 null입니다.

    public Vector3 BeginPosition { get; protected set; }    
    public Vector3 EndPosition { get; protected set; }
    public Vector3 CurMovingDirection { get; protected set; }
    public virtual EShapeOfAttack ShapeOfAttack { get { return EShapeOfAttack.Directional; } }

    public TopdownRigidbody TopdownRigidbody { get; private set; }
    /// <summary>
    /// A bullet that is pit-falling can't move, whatever the count is.
    /// </summary>
    public bool CanMove { get { return canMoveCount > 0 && (TopdownRigidbody == null || TopdownRigidbody.IsPitFalling == false); }
        set { NetworkcanMoveCount = canMoveCount + (value ? 1 : -1); } }

    public Timer destroyTimer = new Timer(3f);

    public virtual void OnSpawnFinalized() { }
    public int Move(RaycastHit2D[] hits) {
        //before Update
        if(isFallingWithDelay && !delayFallingEnabled) {
            if(fallingDelayTimer.Update(Time.deltaTime)) {
                delayFallingEnabled = true;
                TopdownRigidbody.SetGravityScale(fallingGravityScale);
            }
        }

        // Destroy on pit-falling applies only when destroy on grounded is off.
        if (destroyOnGrounded == false && destroyOnPitFalling && TopdownRigidbody.IsPitFalling) {
            Bullet.DestroySelf(false);
        }

        // With time only, the timer runs every frame. With grounded and time, it runs only on
        // grounded frames. With grounded only, the first grounded frame destroys. DestroySelf does
        // not return, so OnMove still runs this frame.
        if (!destroyOnGrounded && destroyOnTime) {
            if (destroyTimer.Update(Time.deltaTime)) {
                Bullet.DestroySelf(false);
            }
        }
        else if(destroyOnGrounded && destroyOnTime) {
            if (TopdownRigidbody.IsGrounded) {
                if (destroyTimer.Update(Time.deltaTime)) {
                    Bullet.DestroySelf(false);
                }
            }
        }
        else if(destroyOnGrounded && destroyOnTime == false) {
            if (TopdownRigidbody.IsGrounded) {
                Bullet.DestroySelf(false);
            }
        }

        int result = OnMove(hits);
        //after Update
        return result;
    }
    public virtual int OnMove(RaycastHit2D[] hits) { return 0; }
    public virtual void ClientMove() { }

    public virtual void Initialize(Bullet bullet) {
        this.Bullet = bullet;
        TopdownRigidbody = bullet.GetComponent<TopdownRigidbody>();
        // Each flag that needs TopdownRigidbody is cleared when the body is missing. The
        // flag-gated accesses in Move depend on this.
        if (destroyOnGrounded && TopdownRigidbody == null) {
            Debug.LogError($"destroyOnGrounded가 켜져있으나, TopdownRigidbody가 존재하지 않음 {transform}");
            destroyOnGrounded = false;
        }
        if(destroyOnPitFalling && TopdownRigidbody == null) {
            Debug.LogError($"destroyOnPitFalling가 켜져있으나, TopdownRigidbody가 존재하지 않음 {transform}");
            destroyOnPitFalling = false;
        }
        if(isFallingWithDelay && TopdownRigidbody == null) {
            Debug.LogError($"isFallingWithDelay가 켜져있으나, TopdownRigidbody가 존재하지 않음 : {transform}");
            isFallingWithDelay = false;
        }

        defaultDestroyTime = destroyTimer.time;
    }
    public virtual void SetMotionData(Vector3 begin, Vector3 end) {
        NetworkcanMoveCount = 0;

        BeginPosition = begin;
        EndPosition = end;
        CurMovingDirection = (end - begin).normalized;
        delayFallingEnabled = false;

        //SET DESTROY TIMER
        {
            // The lifetime is randomized around the default. A default of 3 with an error of 0.5
            // gives a time between 2.5 and 3.5.
            if (Mathf.Abs(destroyTimerError) > float.Epsilon)
                destroyTimer.time = defaultDestroyTime + Random.Range(-destroyTimerError, destroyTimerError);
            else
                destroyTimer.time = defaultDestroyTime;
        }

        //SET TOPDOWN_RIGIDBODY
        if(TopdownRigidbody) {
            TopdownRigidbody.YPosition = Bullet.TopdownActor.YPos;
            // Gravity is off while the module is disabled or the fall is delayed. Move restores
            // fallingGravityScale once fallingDelayTimer fires.
            if (enabled == false || isFallingWithDelay) {
                TopdownRigidbody.SetGravityScale(0f);
            }
        }
    }
    public void SetDestroyTime(float time) {
        // Only the server sends this. Clients pick up the new time through the RPC.
        if(isServer)
            RpcSetDestroyTimer(time);
    }
    [ClientRpc]
    public void RpcSetDestroyTimer(float time) {
        destroyTimer.time = time;
    }


    public virtual void OnDamageApplied(Vector2 direction) { }
    public virtual void Bounce(RaycastHit2D hit) { }

    /// <summary>
    /// 충돌여부를 재검증해줍니다. //파괴 가능여부 등이 될 수 있음.
    /// </summary>
    public virtual bool ValidateCollision(Collider2D hit) {
        return true;
    }

    /// <summary>
    /// Runs on clients when the synced value changes, and on the server through the
    /// NetworkcanMoveCount setter.
    /// </summary>
    public virtual void OnCanMoveCountChanged(int oldValue, int newValue) { }
}
