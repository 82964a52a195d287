/*
 * Experience pickup that splits its work between peers: the server handles homing, sliding with
 * friction, pickup and destruction, while each client runs the vertical fall. On pickup the
 * target's LevelController gains amount, divided by up to three connections unless
 * ignoreAdjustment is set. Only the owning client sees the orb, hears the sound and gets the
 * effect. RpcHide then hides the orb everywhere, and NetworkServer.Destroy removes it after a
 * one-second wait.
 */
using System.Collections.Generic;
using Febucci.UI;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Exp : NetworkBehaviour
{
    /// <summary>
    /// Filled in OnStartServer; ClearExpInstances destroys each entry and then empties the list.
    /// </summary>
    public static List<GameObject> managedExpInstances = new List<GameObject>();
    public static void ClearExpInstances()
    {
        foreach(var i in managedExpInstances)
            Destroy(i);
        managedExpInstances.Clear();
    }

    public UnitAvatar target;
    private UnitAvatar acquired;
    
    public SpriteRenderer spriteRenderer;
    public int amount = 100;

    /// <summary>
    /// Set by EXPOrb so that its reward skips the per-player division in Update.
    /// </summary>
    [HideInInspector] public bool ignoreAdjustment;
    
    [Header("Physics")]
    public float yVelocity = 0;
    public Vector2 moveVelocity;
    
    
    public GameObject acquireFxPrefab;
    public StudioEventEmitter acquireSoundEvent;

    private TopdownActorRenderingMetadata topdownActor;
    private void Awake()
    {
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        localY = 0.0625f;
    }

    private float angle = 0;
    private float localY;
    private Timer collisionTimer = new Timer(0.2f);
    
    [Header("Destroy")]
    private Timer waitDestroyTimer = new Timer(1f); 
    private void Update()
    {
        if (isServer)
        {
            // 섬멸 처리
            if (!target)
            {
                // With the target gone there is nothing to home on, so the orb is removed.
                NetworkServer.Destroy(gameObject);
                return;
            }
        
            // 흭득후 유예시간
            if (!topdownActor.bodyRenderer.enabled)
            {
                // A hidden body means the orb was already collected; the object stays until
                // waitDestroyTimer reports one second has passed.
                if (waitDestroyTimer.Update(Time.deltaTime))
                {
                    NetworkServer.Destroy(gameObject);
                }
                return;
            }

            if (acquired)
            {
                Vector3 dir = acquired.transform.position - transform.position;

                if (dir.magnitude < 0.8f)
                {
                    if (acquired.TryGetComponent(out LevelController lvController))
                    {
                        if (!ignoreAdjustment)
                        {
                            // Example: amount 100 with five connections is capped at 3 and gives
                            // RoundToInt(33.33) = 33; with one connection it gives 100.
                            int numOfPlayers = NetworkServer.connections.Count;
                            if (numOfPlayers > 3)
                                numOfPlayers = 3;

                            int goodAmount = Mathf.RoundToInt((float)amount / (float)numOfPlayers);
                            lvController.AddExp(goodAmount);
                        }
                        else
                        {
                            lvController.AddExp(amount);
                        }
                        
                    }
                    
                    if (target.connectionToClient == null)
                    {
                        if(acquireSoundEvent)
                            acquireSoundEvent.Play();
                    }
                    else
                    {
                        TargetAcquire(target.connectionToClient);
                    }
                    // Disabling the server's renderer sends the next Update into the grace-period
                    // branch, so the experience is granted only once.
                    topdownActor.bodyRenderer.enabled = false;
                    RpcHide();
                }
                else
                {
                    transform.Translate(dir.normalized * 10f * Time.deltaTime);
                }
            
                
                
                return;
            }

            // This landing test reads yVelocity and localY, which only the isClient block below
            // advances; on a host both halves run in the same frame.
            if (yVelocity < 0 && localY <= 0.0625f)
            {
                if (collisionTimer.Update(Time.deltaTime))
                {
                    if ((target.transform.position - transform.position).magnitude < 12f)
                    {
                        acquired = target;
                    }
                }
            }

            if (yVelocity < 0 && localY <= 0.0625f)
            {
                // On the ground, friction is ten times stronger: 30 against 3 units per second
                // squared.
                moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime * 10);
            }
            else
            {
                moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime);
            }
        
        
            // A tile within one second of travel blocks this frame's move, while the velocity
            // keeps decaying.
            if(!Physics2D.Raycast(transform.position,  moveVelocity.normalized, moveVelocity.magnitude,CombatManager.TileLayerMask))
                transform.Translate(moveVelocity * Time.deltaTime);

            
        }

        if (isClient)
        {
            // Gravity is 25 units per second squared, so a jump of 6 to 11 lands after about 0.5
            // to 0.9 s.
            yVelocity -= 25f * Time.deltaTime;
            localY += yVelocity * Time.deltaTime;
            
            if(yVelocity <0 && localY <= 0.0625f)
            {
                localY = 0.0625f;
            }
        }
        
        // Body height is localY plus y; with angle at 0, y is 0.0625.
        float y = Mathf.Sin(angle) * 0.15f + 0.0625f;
        topdownActor.body.localPosition = new Vector3(0, localY + y, 0);
    }
    
    public override void OnStartServer()
    {
        base.OnStartServer();
        managedExpInstances.Add(gameObject);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        
        // The target owns the orb, so only that player sees it; everyone else gets alpha 0.
        if (isOwned)
        {
            spriteRenderer.color = new Color(1,1,1,1);
        }
        else
        {
            spriteRenderer.color = new Color(1,1,1,0);
        }
    }

    /// <summary>
    /// Sets the server's velocities and sends the same values to clients, which need yVelocity for
    /// their fall; it therefore has to run after NetworkServer.Spawn.
    /// </summary>
    public void AddPhysicalForce(Vector2 move, float jump)
    {
        moveVelocity = move;
        yVelocity = jump;

        RpcAddPhysicalForce(move, jump);
    }

    [ClientRpc]
    private void RpcAddPhysicalForce(Vector2 move, float jump)
    {
        moveVelocity = move;
        yVelocity = jump;
    }


    [ClientRpc]
    private void RpcHide()
    {
        topdownActor.bodyRenderer.enabled = false;
    }

    /// <summary>
    /// Runs only on the target's client, so the sound and effect are that player's alone.
    /// </summary>
    [TargetRpc]
    private void TargetAcquire(NetworkConnectionToClient conn)
    {
        if(acquireSoundEvent)
            acquireSoundEvent.Play();

        if (acquireFxPrefab)
        {
            SpriteFx.Pool.Spawn(acquireFxPrefab, transform.position).SetBodyYPos(topdownActor.CenterYPos);
        }
    }
}
