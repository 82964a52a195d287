/*
 * Plays an end-of-chapter cutscene object on every peer: it fades in, shows a circle, catches the
 * host player's avatar, pulls it to the circle, drains it with particle effects and finally kills
 * every player. Server-side entry methods set synced fields or fire ClientRpcs. Update then reads
 * executionState and steps it forward by one through the transitional EChapter1EndCutSceneState
 * values, playing visuals locally while only the server moves the avatar. CatchReady must run
 * before Catch, because the state transitions use catchFxAnimationTransition and hostAvatar.
 */
using Mirror;
using UnityEngine;

public class Chapter1EndCutSceneAskardObj : NetworkBehaviour
{
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer shadowSpriteRenderer;
    /// <summary>
    /// Alpha gained per second while fading in; at 3 a fully transparent sprite is opaque after a
    /// third of a second.
    /// </summary>
    public float alphaSpeed = 3f;

    [HideInInspector] [SyncVar]
    public int executionState;
    [HideInInspector] [SyncVar]
    public bool showSelf;

    /// <summary>
    /// Found by RpcCreateCatchFx on the host and synced so remote clients can attach their own
    /// catch effect.
    /// </summary>
    [HideInInspector] [SyncVar]
    public UnitAvatar hostAvatar;

    [Header("Circle Fx")]
    public Transform circleFxPoint;
    public GameObject circleFxPrefab;
    public float circleFxShowSpeed = 1f;
    public float circleFxHideSpeed = 2f;
    private SpriteFx circleFx;
    /// <summary>
    /// Starts fully transparent so the circle fades in.
    /// </summary>
    private Color circleFxColor = new Color(1f, 1f, 1f, 0);
    /// <summary>
    /// Cleared on the catch transition, after which the circle fades out and returns to the pool.
    /// </summary>
    private bool circleFxShow = true;

    /// <summary>
    /// Delays the pull after the catch transition; the Check guard in Update makes it trigger once.
    /// </summary>
    public Timer catchDelayTimer = new Timer(2f, false, false);
    private bool isCatched;

    [Header("Catch Fx")]
    public GameObject catchFxPrefab;
    private SpriteFx catchFx;
    private SpriteFxAnimation_AskardCatchFx catchFxAnimationTransition;
    public float catchMoveSpeed = 2f;

    [Header("Drain")]
    public Transform SeedTransform;
    public AskardExecutionFx drainFxPrefab;
    public SpriteRenderer avatarDrainEffectSpriteRenderer;
    /// <summary>
    /// Shrinks by 10% after each spawn down to a floor of 0.05: 0.1, 0.09, 0.081, and so on,
    /// hitting the floor at the seventh spawn.
    /// </summary>
    public Timer drainFxIntervalTimer = new Timer(0.1f);
    public Timer drainFloatingDelayTimer = new Timer(2f, false, false);
    public float drainFloatingSpeed = 0.3f;
    private float curDrainFloatingSpeed;
    public int lastDrainFxCount = 15;
    public float avatarDrainEffectSpeed = 2f;
    /// <summary>
    /// Shader dissolve amount; it falls from 1 to 0 over 1/avatarDrainEffectSpeed seconds, 0.5 at
    /// the default, and then the drain sprite is hidden.
    /// </summary>
    private float splitValue = 1f;
    private MaterialPropertyBlock mpb;

    [HideInInspector]
    [SyncVar]
    public bool drain;
    /// <summary>
    /// Set by RpcDrainEnd and cleared on the next frame, so the final burst of lastDrainFxCount
    /// effects spawns once.
    /// </summary>
    private bool drainLast;

    [Header("Death")]
    public Timer deathDelayTimer = new Timer(1.75f, false, false);

    [Header("Floor Info")]
    public string floorName = "Desert_OtherWorld";
    public string spawnPointId = "FLOORSTARTING";

    private void Awake()
    {       
        // Reused for the drain renderer so its shader values change without creating material
        // instances.
        mpb = new MaterialPropertyBlock();
    }

    private void Update()
    {
        // Everything in this block needs the host avatar, which is only known once
        // RpcCreateCatchFx has run on the host and the value has synced to this peer.
        if (hostAvatar != null)
        {
            if (avatarDrainEffectSpriteRenderer.gameObject.activeSelf)
            {
                // Tracks the avatar's ground position raised by its rigidbody height.
                avatarDrainEffectSpriteRenderer.transform.position = hostAvatar.transform.position + Vector3.up * hostAvatar.TopdownRigidbody.YPosition;
                splitValue -= Time.deltaTime * avatarDrainEffectSpeed;
                splitValue = Mathf.Clamp01(splitValue);
                if (splitValue <= 0)
                {
                    avatarDrainEffectSpriteRenderer.gameObject.SetActive(false);
                }
                // The block also carries the _MainTex set in RpcDrain, so both values reach the
                // renderer together.
                mpb.SetFloat("_SplitValue", splitValue);
                avatarDrainEffectSpriteRenderer.SetPropertyBlock(mpb);
            }

            if (drain && drainFxIntervalTimer.Update(Time.deltaTime))
            {
                // Each effect starts half a unit above the avatar's body and travels to
                // SeedTransform.
                Instantiate(drainFxPrefab, hostAvatar.transform.position + Vector3.up * (hostAvatar.TopdownRigidbody.YPosition + 0.5f), Quaternion.identity).SetMove(SeedTransform.position);
                drainFxIntervalTimer.time = drainFxIntervalTimer.time * 0.9f;
                drainFxIntervalTimer.time = Mathf.Clamp(drainFxIntervalTimer.time, 0.05f, 99f);
            }

            if (drainLast)
            {
                drainLast = false;
                for (int i = 0; i < lastDrainFxCount; i++)
                {
                    Instantiate(drainFxPrefab, hostAvatar.transform.position + Vector3.up * (hostAvatar.TopdownRigidbody.YPosition + 0.5f), Quaternion.identity).SetMove(SeedTransform.position);
                }
            }
            
        }

        // Only the server moves the avatar, at catchMoveSpeed units per second, stopping within
        // 0.1 units of the circle point.
        if (isCatched)
        {
            if (isServer)
            {
                Vector2 dir = circleFxPoint.transform.position - hostAvatar.transform.position;
                if (dir.magnitude > 0.1f)
                {
                    hostAvatar.TopdownRigidbody.RequestMove(dir.normalized * catchMoveSpeed * Time.deltaTime);
                }
            }
        }
        
        // Only fades in; the shadow receives the same colour, alpha included.
        if (showSelf)
        {
            Color color = spriteRenderer.color;
            color.a = Mathf.MoveTowards(color.a, 1, alphaSpeed * Time.deltaTime);
            spriteRenderer.color = color;
            shadowSpriteRenderer.color = color;
        }

        // The circle fades in at circleFxShowSpeed, one second from transparent at the default,
        // and fades out at circleFxHideSpeed, half a second, before being despawned.
        if (circleFx)
        {
            if (circleFxShow)
            {
                if (circleFxColor.a < 1f)
                {
                    circleFxColor.a = Mathf.MoveTowards(circleFxColor.a, 1, circleFxShowSpeed * Time.deltaTime);
                    circleFxColor.a = Mathf.Clamp01(circleFxColor.a);
                    circleFx.SetColor(circleFxColor);
                }
            }
            else
            {
                if (circleFxColor.a > 0)
                {
                    circleFxColor.a = Mathf.MoveTowards(circleFxColor.a, 0, circleFxHideSpeed * Time.deltaTime);
                    circleFxColor.a = Mathf.Clamp01(circleFxColor.a);
                    circleFx.SetColor(circleFxColor);
                }
                else
                {
                    circleFx.Despawn();
                    circleFx = null;
                }
            }
        }

        // Remote clients have no server connection list, so they attach the catch effect to the
        // synced host avatar here.
        if (!isServer && catchFx == null && hostAvatar != null)
        {
            catchFx = SpriteFx.Pool.Spawn(catchFxPrefab, hostAvatar.transform.position);
            catchFxAnimationTransition = catchFx.overrideAnimationTransition as SpriteFxAnimation_AskardCatchFx;
            catchFx.SetParent(hostAvatar.transform);
        }
        if (catchFx != null && hostAvatar != null)
        {
            catchFx.SetBodyYPos(hostAvatar.TopdownRigidbody.YPosition);
        }
        // The transitional states run for one frame on each peer: they advance the state, step the
        // catch animation and, on the server, adjust the avatar's physics.
        if (executionState == (int)EChapter1EndCutSceneState.CircleFxCreated)
        {
            executionState = executionState + 1;
            circleFxShow = false;
            catchFxAnimationTransition.NextStep();
            if (isServer)
            {
                hostAvatar.TopdownRigidbody.SetGravityVelocityAndScale(0.3f, 0f);
                hostAvatar.StartHitFeedback(999, 0, 999);
            }
        }
        else if (executionState == (int)EChapter1EndCutSceneState.CatchFxCreated)
        {
            // Check blocks the timer after its first trigger, so the pull starts exactly once.
            if (!catchDelayTimer.Check() && catchDelayTimer.Update(Time.deltaTime))
            {
                if (isServer)
                {
                    hostAvatar.TopdownRigidbody.SetGravityVelocity(0f);
                }
                isCatched = true;
            }
        }
        else if (executionState == (int)EChapter1EndCutSceneState.Drain)
        {
            executionState = executionState + 1;
            catchFxAnimationTransition.NextStep();
        }
        else if (executionState == (int)EChapter1EndCutSceneState.Draining)
        {
            // Floating speed ramps up during the first two seconds of draining and then eases back
            // to zero; at 0.3 it takes one second to reach full speed and one second to stop.
            if (!drainFloatingDelayTimer.Check())
            {
                drainFloatingDelayTimer.AddTimer(Time.deltaTime);
                curDrainFloatingSpeed = Mathf.MoveTowards(curDrainFloatingSpeed, drainFloatingSpeed, drainFloatingSpeed * Time.deltaTime);
            }
            else
            {
                curDrainFloatingSpeed = Mathf.MoveTowards(curDrainFloatingSpeed, 0, drainFloatingSpeed * Time.deltaTime);
            }
            if (isServer)
            {
                hostAvatar.TopdownRigidbody.SetGravityVelocity(curDrainFloatingSpeed);
            }
        }
        else if (executionState == (int)EChapter1EndCutSceneState.DrainEnd)
        {
            executionState = executionState + 1;
            catchFxAnimationTransition.NextStep();

            if (isServer)
            {
                hostAvatar.TopdownRigidbody.SetGravityVelocity(0f);
            }
        }
        else if (executionState == (int)EChapter1EndCutSceneState.DrainEnding)
        {
            if (isServer)
            {
                // After the delay, gravity scale is restored and Death runs once, on the server
                // only.
                if (!deathDelayTimer.Check() && deathDelayTimer.Update(Time.deltaTime))
                {
                    hostAvatar.TopdownRigidbody.SetGravityVelocityAndScale(0f, 1f);
                    Death();
                }
            }
        }
    }

    /// <summary>
    /// Sets the chapter-clear switch and save flag, then forces every connected player's avatar to
    /// die; it reads the server's connection list, so Update calls it only under isServer.
    /// </summary>
    public void Death()
    {
        SwitchManager.SetDestinySwitch("Chapter1Clear", true, false);
        SaveManager.Current.SetBool("Chapter2BeginCutScene", true);


        foreach (NetworkConnectionToClient item in NetworkServer.connections.Values)
        {
            if (item.identity)
            {
                item.identity.GetComponent<PlayerAvatar>().ForceDie();
            }
        }
    }

    /// <summary>
    /// The entry methods return early off the server; their effects reach clients through SyncVars
    /// or ClientRpcs.
    /// </summary>
    public void ShowSelf()
    {
        if (!isServer)
        {
            return;
        }
        showSelf = true;
    }

    public void CreateCircleFx()
    {
        if (!isServer)
        {
            return;
        }
        RpcCreateCircleFx();
    }
    [ClientRpc]
    public void RpcCreateCircleFx()
    {
        circleFx = SpriteFx.Pool.Spawn(circleFxPrefab, circleFxPoint.position);
        circleFx.SetColor(circleFxColor);
    }

    public void CatchReady()
    {
        if (!isServer)
        {
            return;
        }
        RpcCreateCatchFx();
    }

    public void Catch()
    {
        if (!isServer)
        {
            return;
        }
        // Only sets the state; Update performs the transition on each peer.
        executionState = (int)EChapter1EndCutSceneState.CircleFxCreated;
    }

    [ClientRpc]
    public void RpcCreateCatchFx()
    {
        // On the host, the avatar whose isServer is true is the host player's own; the first match
        // is stored as hostAvatar and the loop exits.
        foreach (var item in NetworkServer.connections.Values)
        {
            if (item.identity)
            {
                var avatar = item.identity.GetComponent<PlayerAvatar>();
                if (avatar.isServer)
                {
                    catchFx = SpriteFx.Pool.Spawn(catchFxPrefab, avatar.transform.position);
                    catchFxAnimationTransition = catchFx.overrideAnimationTransition as SpriteFxAnimation_AskardCatchFx;
                    catchFx.SetParent(avatar.transform);
                    hostAvatar = avatar;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Not server-guarded: it sets the state and drain flag locally, and only the server broadcasts
    /// RpcDrain.
    /// </summary>
    public void Drain()
    {
        executionState = (int)EChapter1EndCutSceneState.Drain;
        drain = true;
        if (isServer)
        {
            RpcDrain();
        }
    }
    [ClientRpc]
    public void RpcDrain()
    {
        if (hostAvatar != null)
        {
            // Copies the avatar's current body sprite, texture and scale onto the drain renderer
            // so the shader dissolves a matching copy, facing included.
            avatarDrainEffectSpriteRenderer.gameObject.SetActive(true);
            avatarDrainEffectSpriteRenderer.transform.position = hostAvatar.transform.position + Vector3.up * hostAvatar.TopdownRigidbody.YPosition;
            avatarDrainEffectSpriteRenderer.transform.localScale = hostAvatar.transform.localScale;
            avatarDrainEffectSpriteRenderer.sprite = hostAvatar.TopdownActor.bodyRenderer.sprite;
            mpb.SetTexture("_MainTex", hostAvatar.TopdownActor.bodyRenderer.sprite.texture);
        }
    }

    public void DrainEnd()
    {
        // Stops periodic drain spawns; the RPC then triggers the final burst.
        drain = false;
        if (isServer)
        {
            RpcDrainEnd();
        }
    }
    [ClientRpc]
    public void RpcDrainEnd()
    {
        drainLast = true;
    }

    /// <summary>
    /// Jumps to DrainEnd and releases the pull toward the circle.
    /// </summary>
    public void Execution()
    {
        executionState = (int)EChapter1EndCutSceneState.DrainEnd;
        isCatched = false;
    }
}
