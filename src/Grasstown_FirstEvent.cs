/*
 * Runs a scripted networked scene whose server picks one of three modes at start: the chapter-two
 * Askard cutscene, a quiet visit with an empty mat, or the first-visit battle and NPC reveal. The
 * server's Update watches player positions to trigger each stage, and the stages then run as
 * coroutines. State reaches clients through SyncVars and ClientRpcs. Each client's Update then
 * animates Askard's sprite and fades the red colour filter, driven by askardAppearType and
 * colorFadePhase. Both event paths end by setting eventFinishAddVisitCountPhase to 1, and Update
 * later saves the incremented visit count once.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using FMODUnity;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;
using UnityEngine.Rendering.Universal;
public class Grasstown_FirstEvent : NetworkBehaviour
{
    public bool enableEvent = false;
    public bool enableEP2Event = false;
    /// <summary>
    /// 0 means nothing to save, 1 means save the visit count when eventFinishedTimer fires, and 2
    /// means it has been saved, so the write happens only once per server start.
    /// </summary>
    private int eventFinishAddVisitCountPhase = 0;
    /// <summary>
    /// The saved visit count plus one, computed in OnStartServer. It is written back only if the
    /// phase above reaches 1, so the red-merchant path never advances it.
    /// </summary>
    private int ruinEntered = 0;
    public GameObject emptyMatPrefab;
    private GameObject emptyMatObject;
    [SyncVar(hook = nameof(HookEmptyMatSpawned))]
    public bool emptyMatSpawned = false;
    /// <summary>
    /// Server-side setter that uses dirty bit 1. Assigning through it replicates the value and runs
    /// HookEmptyMatSpawned, whereas assigning the field directly would not.
    /// </summary>
    public bool NetworkemptyMatSpawned { get => emptyMatSpawned; set => GeneratedSyncVarSetter(value, ref emptyMatSpawned, 1uL, HookEmptyMatSpawned); }
    [Header("Askard")]
    [SyncVar]
    public int askardAppearType = 0;
    /// <summary>
    /// Dirty bit 2 with no hook. Clients read the raw field every frame in Update instead of
    /// reacting to changes.
    /// </summary>
    public int NetworkaskardAppearType { get => askardAppearType; set => GeneratedSyncVarSetter(value, ref askardAppearType, 2uL, null); }
    private int askardFakeAnimationIndex = 0;
    public Timer askardFakeAnimationTimer = new Timer(0.1f);
    public Sprite[] askardFakeAnimationSprites = new Sprite[0];
    public SpriteRenderer askardRenderer;
    public GameObject askardShadow;
    private MaterialPropertyBlock askardMpb;
    /// <summary>
    /// Written to the _SplitValue shader property. It starts at 1 and falls to 0 while Askard
    /// leaves.
    /// </summary>
    private float askardSplitValue;
    /// <summary>
    /// Only advances while askardAppearType is HideYourLegs, so the 0.45 s delay in Update counts
    /// from that change.
    /// </summary>
    private float askardTimer;
    public Transform askardHideY;
    [Header("Red Sky")]
    public StudioEventEmitter dryThunderSound;
    public Vector2 detectArea_lb = Vector2.zero;
    public Vector2 detectArea_rt = Vector2.one;
    /// <summary>
    /// Set by the server once a player enters the detection rectangle, so the spark fog and
    /// safe-mode switch happen only once.
    /// </summary>
    private bool darkPower = false;
    public Color32 startColor = new Color32(255, 255, 255, 255);
    public Color32 targetColor = new Color32(221, 147, 147, 255);
    public LocalizedString surpriseText = new LocalizedString("Say_GrasstownEvent_First_OpenDoor");
    private ColorAdjustments colorAdjustments;
    private float colorFadeRatio = 0f;
    /// <summary>
    /// 0 means idle, 1 means fading toward targetColor and 2 means fading back toward startColor,
    /// as stepped in Update.
    /// </summary>
    private int colorFadePhase = 0;
    Timer eventFinishedTimer = new Timer(1f);
    [Header("Battle")]
    public EnemySpawner enemySpawner;
    private bool enemyCleared = false;
    [Header("'...' Bubble")]
    public Interactable hidingInteraction;
    Timer waitingSpeechBubbleTimer = new Timer(6.3f);
    private bool waitingPlayerInteraction = false;
    [Header("Spawn Avatar")]
    public StudioEventEmitter knockDoorSound;
    public StudioEventEmitter openDoorSound;
    public EventReference reBGM;
    public SocialAvatarSpawer avatarSpawner;
    private bool npcSpawned = false;
    [Header("EP2")]
    [SyncVar(hook = nameof(HookTrackTempTargetValue))]
    public bool trackTempTarget = false;
    /// <summary>
    /// Dirty bits 4 and 8 keep these two SyncVars separate from the two above. Each hook runs on
    /// clients to move the camera or lock input.
    /// </summary>
    public bool NetworktrackTempTarget { get => trackTempTarget; set => GeneratedSyncVarSetter(value, ref trackTempTarget, 4uL, HookTrackTempTargetValue); }
    [SyncVar(hook = nameof(HookPlayerMoveBlockValue))]
    public bool playerMoveBlock = false;
    public bool NetworkplayerMoveBlock { get => playerMoveBlock; set => GeneratedSyncVarSetter(value, ref playerMoveBlock, 8uL, HookPlayerMoveBlockValue); }
    public Transform ep2CameraTarget;
    /// <summary>
    /// Local guard that lets BlockPlayerMove change PlayerInputController only when this
    /// component's own block state actually flips.
    /// </summary>
    private bool playerMoveBlocked;
    /// <summary>
    /// 0 means waiting for a player to cross askardEP2Y, 1 means the cutscene coroutine is running,
    /// and 2 means finished. Update acts only on 0.
    /// </summary>
    public int ep2EventPhase = 0;
    public Transform askardEP2Y;
    public LocalizedString askardName = new LocalizedString("SocialID_Boss_Askard__Name");
    public LocalizedString[] ep2SpeechBubbleTexts = new LocalizedString[0];
    [Header("Spawn Askard NPC (chapter2)")]
    public SocialAvatarSpawer askardSpawner;
    /// <summary>
    /// One bubble at a time: every spawner despawns the previous bubble before replacing it.
    /// </summary>
    private UI_SpeechBubble currentSpeechBubble;
    void OnDrawGizmos()
    {
        // Draws the same rectangle that Update tests against: both corners are offsets from this
        // object's position, so detectArea_lb must be below and left of detectArea_rt.
        Vector2 boundA = (Vector2)transform.position + detectArea_lb;
        Vector2 boundB = (Vector2)transform.position + detectArea_rt;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((boundA + boundB) * 0.5f, boundB - boundA);
    }
    void Awake()
    {
        askardMpb = new MaterialPropertyBlock();
    }
    void Start()
    {
        // Every Update path that waits for the battle depends on this subscription, because
        // CheckEnemyState polls the flag set by the handler.
        enemySpawner.OnClear += EnemySpawner_OnClear;
        askardTimer = 0f;
        askardSplitValue = 1f;
    }
    void OnDestroy()
    {
        enemySpawner.OnClear -= EnemySpawner_OnClear;
        // Removes the ColorAdjustments override that DarkLocal added to the shared camera volume,
        // so the red tint does not carry over into later scenes.
        if (colorAdjustments)
        {
            colorAdjustments.active = false;
            if (GameCamera.Instance)
            {
                GameCamera.Instance.volume.profile.Remove<ColorAdjustments>();
            }
            colorAdjustments = null;
        }
    }
    void Update()
    {
        if (isServer)
        {
            // Saving waits until the host is no longer travelling. Once the one-second timer
            // fires, the count is stored and the phase moves to 2, so the write is not repeated.
            if (DungeonManager.Instance && !DungeonManager.Instance.IsHostTraveling)
            {
                if (eventFinishAddVisitCountPhase == 1)
                {
                    if (eventFinishedTimer.Update(Time.deltaTime))
                    {
                        SaveManager.Current.SetInt("GrasstownRuinEntered", ruinEntered);
                        eventFinishAddVisitCountPhase = 2;
                    }
                }
            }
            if (enableEP2Event)
            {
                // Stage one: the first player avatar found inside the rectangle turns off safe
                // mode for everyone and tells all clients to start the dark effect. The break
                // stops a second trigger in the same frame.
                if (!darkPower)
                {
                    foreach (var pair in NetworkServer.connections)
                    {
                        NetworkConnectionToClient conn = pair.Value;
                        if (conn.identity)
                        {
                            PlayerAvatar avatar;
                            if (conn.identity.TryGetComponent<PlayerAvatar>(out avatar))
                            {
                                Vector2 boundA = (Vector2)transform.position + detectArea_lb;
                                Vector2 boundB = (Vector2)transform.position + detectArea_rt;
                                Vector3 position = conn.identity.transform.position;
                                if (position.x >= boundA.x && position.y >= boundA.y && position.x <= boundB.x && position.y <= boundB.y)
                                {
                                    darkPower = true;
                                    SetSafeMode(false);
                                    RpcShowSparkFog();
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Stage two: once the fog is up, any player at or below askardEP2Y starts the
                    // cutscene. Setting ep2EventPhase to 1 first keeps later frames from starting
                    // it again.
                    if (ep2EventPhase == 0)
                    {
                        foreach (var pair in NetworkServer.connections)
                        {
                            NetworkConnectionToClient conn = pair.Value;
                            if (conn.identity)
                            {
                                PlayerAvatar avatar;
                                if (conn.identity.TryGetComponent<PlayerAvatar>(out avatar))
                                {
                                    if (conn.identity.transform.position.y <= askardEP2Y.position.y)
                                    {
                                        ep2EventPhase = 1;
                                        // Replicated through the SyncVar, so every client's hook
                                        // blocks its own avatar input before the coroutine starts.
                                        NetworkplayerMoveBlock = true;
                                        StartCoroutine(EP2EventPhase1Coroutine());
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (enableEvent)
            {
                if (!darkPower)
                {
                    foreach (var pair in NetworkServer.connections)
                    {
                        NetworkConnectionToClient conn = pair.Value;
                        if (conn.identity)
                        {
                            PlayerAvatar avatar;
                            if (conn.identity.TryGetComponent<PlayerAvatar>(out avatar))
                            {
                                Vector2 boundA = (Vector2)transform.position + detectArea_lb;
                                Vector2 boundB = (Vector2)transform.position + detectArea_rt;
                                Vector3 position = conn.identity.transform.position;
                                if (position.x >= boundA.x && position.y >= boundA.y && position.x <= boundB.x && position.y <= boundB.y)
                                {
                                    darkPower = true;
                                    SetSafeMode(false);
                                    RpcShowSparkFog();
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (askardAppearType == (int)AskardAppearType.AppearByDoor)
                {
                    foreach (var pair in NetworkServer.connections)
                    {
                        NetworkConnectionToClient conn = pair.Value;
                        if (conn.identity)
                        {
                            PlayerAvatar avatar;
                            if (conn.identity.TryGetComponent<PlayerAvatar>(out avatar))
                            {
                                if (conn.identity.transform.position.y <= askardHideY.position.y)
                                {
                                    NetworkaskardAppearType = (int)AskardAppearType.HideYourLegs;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Re-sends the "..." bubble each time the timer fires, until SpawnNpc marks the
                // NPC as spawned.
                if (waitingPlayerInteraction)
                {
                    if (!npcSpawned)
                    {
                        if (waitingSpeechBubbleTimer.Update(Time.deltaTime))
                        {
                            RpcCreateWaitingSpeechBubble();
                        }
                    }
                }
            }
        }
        if (isClient)
        {
            // Client-side rendering follows askardAppearType alone, so late joiners show the right
            // state without needing an RPC.
            if (askardAppearType == (int)AskardAppearType.AppearByDoor)
            {
                if (!askardRenderer.gameObject.activeSelf)
                {
                    askardRenderer.gameObject.SetActive(true);
                }
                AskardFakeAnimation();
            }
            else if (askardAppearType == (int)AskardAppearType.HideYourLegs)
            {
                // For the first 0.45 s Askard keeps animating. After that the shadow is hidden and
                // _SplitValue falls by 1.1 per second, e.g. from 1 it reaches 0 about 0.91 s later
                // and is clamped there.
                askardTimer += Time.deltaTime;
                if (askardTimer >= 0.45f)
                {
                    if (askardShadow.activeSelf)
                    {
                        askardShadow.SetActive(false);
                    }
                    askardSplitValue -= Time.deltaTime * 1.1f;
                    if (askardSplitValue < 0f)
                    {
                        askardSplitValue = 0f;
                    }
                    askardMpb.SetFloat("_SplitValue", askardSplitValue);
                    askardRenderer.SetPropertyBlock(askardMpb);
                }
                else
                {
                    AskardFakeAnimation();
                }
            }
            else
            {
                if (askardAppearType == (int)AskardAppearType.Hide)
                {
                    if (askardRenderer.gameObject.activeSelf)
                    {
                        askardRenderer.gameObject.SetActive(false);
                    }
                }
            }
            if (colorFadePhase == 1)
            {
                // The ratio moves 0.5 per second, so a full fade from startColor to targetColor
                // takes 2 s and is clamped at 1. Phase 2 runs the same way back down to 0.
                colorFadeRatio += Time.deltaTime * 0.5f;
                if (colorFadeRatio > 1f)
                {
                    colorFadeRatio = 1f;
                }
                if (colorAdjustments)
                {
                    colorAdjustments.colorFilter.Override(Color.Lerp(startColor, targetColor, colorFadeRatio));
                }
            }
            else if (colorFadePhase == 2)
            {
                colorFadeRatio -= Time.deltaTime * 0.5f;
                if (colorFadeRatio < 0f)
                {
                    colorFadeRatio = 0f;
                }
                if (colorAdjustments)
                {
                    colorAdjustments.colorFilter.Override(Color.Lerp(startColor, targetColor, colorFadeRatio));
                }
            }
        }
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        // True only when the local camera observer's main quest progress equals 1. Together with
        // the fifth visit, this selects the chapter-two cutscene.
        bool grasstownVisited = false;
        if (GameCamera.Instance)
        {
            if (GameCamera.Instance.Observer)
            {
                if (GameCamera.Instance.Observer.localDataStorage)
                {
                    if (GameCamera.Instance.Observer.localDataStorage.mainQuestProgress == 1)
                    {
                        grasstownVisited = true;
                    }
                }
            }
        }
        // E.g. a saved count of 4 gives 5 here, which with grasstownVisited takes the EP2 branch.
        // Any other count skips it.
        ruinEntered = SaveManager.Current.GetInt("GrasstownRuinEntered", 0) + 1;
        if (grasstownVisited && ruinEntered == 5)
        {
            enableEvent = false;
            enableEP2Event = true;
            ep2EventPhase = 0;
            NetworkaskardAppearType = (int)AskardAppearType.AppearByDoor;
            // The EP2 path spawns the merchant immediately, dead and as a vendor with no items,
            // instead of waiting for the reveal.
            avatarSpawner.overrideMerchantType = true;
            avatarSpawner.merchantType = EProceduralMerchantType.VendorButNoItem;
            avatarSpawner.startsDead = true;
            avatarSpawner.ManualSpawn();
        }
        else
        {
            int signLevel;
            // A RedMerchant environment level above 0 disables both events and shows the empty
            // mat, via the SyncVar hook, in place of the NPC.
            if (DungeonManager.Instance && DungeonManager.Instance.dungeonEnvironment.TryGetValue("RedMerchant", out signLevel) && signLevel > 0)
            {
                enableEvent = false;
                enableEP2Event = false;
                NetworkemptyMatSpawned = true;
            }
            else
            {
                // Defaults to true until SpawnNPCCoroutine stores false, so the battle and reveal
                // play on first visits only. Later visits spawn the avatar directly and queue the
                // visit-count save.
                enableEvent = SaveManager.Current.GetBool("GrasstownFirstEvent", true);
                enableEP2Event = false;
                if (enableEvent)
                {
                    NetworkaskardAppearType = (int)AskardAppearType.AppearByDoor;
                    StartCoroutine(CheckEnemyState());
                }
                else
                {
                    if (avatarSpawner.spawnTime == SocialAvatarSpawer.ESpawnTime.Spawn)
                    {
                        avatarSpawner.ManualSpawn();
                    }
                    else if (avatarSpawner.spawnTime == SocialAvatarSpawer.ESpawnTime.SetRandomID)
                    {
                        avatarSpawner.enableSpawn = true;
                    }
                    eventFinishAddVisitCountPhase = 1;
                }
            }
        }
        darkPower = false;
        // The enemy spawner only runs for the first-visit battle; the EP2 and red-merchant paths
        // have no enemies.
        enemySpawner.spawnEnabled = enableEvent;
    }
    public void SpawnNpc()
    {
        // Only the server acts. npcSpawned makes the reveal RPC fire once, while the hiding
        // interaction is hidden on every call.
        if (isServer)
        {
            if (!npcSpawned)
            {
                npcSpawned = true;
                RpcSpawnNpc();
            }
            hidingInteraction.gameObject.SetActive(false);
        }
    }
    [ClientRpc]
    void RpcSpawnEmptyMat()
    {
        Debug.Log("Empty Mat Spawned");
    }
    [ClientRpc]
    void RpcSpawnNpc()
    {
        if (knockDoorSound)
        {
            knockDoorSound.Play();
        }
        // Shakes the camera at the hiding spot, replaces any "..." bubble with the surprise line,
        // then starts the fade sequence on each client.
        GameCamera.Instance.targetTracker.CreateCameraShaking(hidingInteraction.transform.position, EShakeCameraType.Impact, Vector2.right * 0.4f, 0.27f, 1f);
        if (currentSpeechBubble)
        {
            currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }
        currentSpeechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(hidingInteraction.transform.position);
        currentSpeechBubble.Initialize(1.5f, "", surpriseText.ToString(), 3f, true);
        StartCoroutine(SpawnNPCCoroutine());
    }
    private IEnumerator SpawnNPCCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        // The callback runs on every client, but only the server persists the outcome: restoring
        // safe mode, clearing GrasstownFirstEvent so the event will not repeat, saving, spawning
        // the avatar and queueing the visit-count save.
        ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, delegate ()
        {
            // NPC 소환!
            Debug.Log("NPC 소환");
            SoundManager.Instance.PlayBGM(reBGM);
            if (isServer)
            {
                SetSafeMode(true);
                SaveManager.CurrentRun.SetBool("GrasstownFirstEvent_ThunderSaved", true);
                SaveManager.Current.SetBool("GrasstownFirstEvent", false);
                SaveManager.Save(true, false);
                avatarSpawner.ManualSpawn();
                eventFinishAddVisitCountPhase = 1;
            }
            if (currentSpeechBubble)
            {
                currentSpeechBubble.Despawn();
                currentSpeechBubble = null;
            }
        }, true, 3.2f, 1f, 0f);
        // Counted from the start of the fade rather than from its callback, so the door sound
        // plays 2.2 s after the reveal RPC arrives.
        yield return new WaitForSeconds(1.7f);
        if (openDoorSound)
        {
            openDoorSound.Play();
        }
    }
    IEnumerator CheckEnemyState()
    {
        // Runs on the server only. After an initial second it polls each frame until
        // EnemySpawner_OnClear sets enemyCleared.
        yield return new WaitForSeconds(1f);
        while (true)
        {
            if (enemyCleared)
            {
                break;
            }
            yield return null;
        }
        // Timeline after the clear: fog fades at 0 s, glitch at 1 s, camera pans to the hiding
        // spot at 2 s, waiting bubbles are enabled at 3.5 s and the interaction appears at 4.5 s.
        // The glitch and camera calls act on the server's own camera only.
        RpcHideSparkFog();
        yield return new WaitForSeconds(1f);
        GameCamera.Instance.glitch.Play(2);
        yield return new WaitForSeconds(1f);
        GameCamera.Instance.targetTracker.SetTempTarget(hidingInteraction.transform, default(Vector3), 3f, false);
        yield return new WaitForSeconds(1.5f);
        waitingSpeechBubbleTimer.SetTimer(999f);
        waitingPlayerInteraction = true;
        yield return new WaitForSeconds(1f);
        hidingInteraction.gameObject.SetActive(true);
        Debug.Log("Bye");
    }
    IEnumerator EP2EventPhase1Coroutine()
    {
        // Snares every player avatar, then 1 s later locks the camera on ep2CameraTarget and shows
        // four lines at 3, 5.8, 9.8 and 14.8 s. At 18.8 s it releases input and camera, sends
        // Askard away and clears the fog.
        foreach (PlayerSpawner pSpawner in PlayerSpawner.MultiplayerList)
        {
            if (pSpawner)
            {
                if (pSpawner.PlayerAvatar)
                {
                    pSpawner.PlayerAvatar.StartSnare();
                }
            }
        }
        yield return new WaitForSeconds(1f);
        NetworktrackTempTarget = true;
        yield return new WaitForSeconds(2f);
        // The enum value cast to int is used as an index into ep2SpeechBubbleTexts on clients, so
        // that array must follow AskardEP2Say's order.
        RpcCreateSpeechBubble(askardRenderer.transform.position, (int)AskardEP2Say.EPC_Conquer_Speach_01);
        yield return new WaitForSeconds(2.8f);
        RpcCreateSpeechBubble(askardRenderer.transform.position, (int)AskardEP2Say.EPC_Conquer_Speach_02);
        yield return new WaitForSeconds(4f);
        RpcCreateSpeechBubble(askardRenderer.transform.position, (int)AskardEP2Say.EPC_Conquer_Speach_03);
        yield return new WaitForSeconds(5f);
        RpcCreateSpeechBubble(askardRenderer.transform.position, (int)AskardEP2Say.EPC_Conquer_Speach_04);
        yield return new WaitForSeconds(4f);
        NetworkplayerMoveBlock = false;
        NetworktrackTempTarget = false;
        ep2EventPhase = 2;
        NetworkaskardAppearType = (int)AskardAppearType.HideYourLegs;
        SetSafeMode(true);
        RpcHideSparkFog();
        foreach (PlayerSpawner pSpawner in PlayerSpawner.MultiplayerList)
        {
            if (pSpawner)
            {
                if (pSpawner.PlayerAvatar)
                {
                    pSpawner.PlayerAvatar.StopSnare(true);
                }
            }
        }
        eventFinishAddVisitCountPhase = 1;
    }
    [ClientRpc]
    private void RpcShowSparkFog()
    {
        // Runs as a coroutine on each client so its waits play locally without blocking the RPC.
        StartCoroutine(DarkLocal());
    }
    [ClientRpc]
    void RpcCreateWaitingSpeechBubble()
    {
        if (currentSpeechBubble)
        {
            currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }
        currentSpeechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(hidingInteraction.transform.position);
        currentSpeechBubble.Initialize(1.5f, "", "...", 3f, true);
    }
    [ClientRpc]
    void RpcCreateSpeechBubble(Vector3 position, int textIdx)
    {
        if (currentSpeechBubble)
        {
            currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }
        // Text is resolved on each client from the index sent by the server, so each client shows
        // its own localisation.
        string sayContent = ep2SpeechBubbleTexts[textIdx].ToString();
        currentSpeechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(position);
        currentSpeechBubble.Initialize(2.5f, askardName.ToString(), sayContent, 3f, true);
        if (GameLogWriter.Instance)
        {
            // Also writes the line, prefixed by Askard's name, into the game log when a log writer
            // exists.
            GameLogWriter.Instance.WriteLog(askardName.ToString() + " : " + sayContent, Color.white);
        }
    }
    private IEnumerator DarkLocal()
    {
        SoundManager.Instance.StopBGM();
        // After the glitch, waits 1.3 s for the thunder, then 0.5 s more before starting the tint.
        // Update only lerps the colour once colorAdjustments has been added here.
        GameCamera.Instance.glitch.Play(0);
        yield return new WaitForSeconds(1.3f);
        if (dryThunderSound)
        {
            dryThunderSound.Play();
        }
        yield return new WaitForSeconds(0.5f);
        colorFadePhase = 1;
        colorFadeRatio = 0f;
        GameCamera.Instance.fireSparkSpawner.SetActive(true);
        // Adds a new ColorAdjustments override to the shared camera volume profile. OnDestroy
        // removes it again.
        colorAdjustments = GameCamera.Instance.volume.profile.Add<ColorAdjustments>(false);
        colorAdjustments.active = true;
    }
    [ClientRpc]
    private void RpcHideSparkFog()
    {
        // Starts the fade back to startColor in Update but leaves the override in place. The
        // colour stays at startColor until OnDestroy removes it.
        colorFadePhase = 2;
        GameCamera.Instance.fireSparkSpawner.SetActive(false);
    }
    private void EnemySpawner_OnClear()
    {
        enemyCleared = true;
    }
    private void SetSafeMode(bool value)
    {
        // Iterates server connections, so this only has an effect when called on the server. It
        // applies to every connected player avatar.
        foreach (var pair in NetworkServer.connections)
        {
            NetworkConnectionToClient conn = pair.Value;
            if (conn.identity)
            {
                PlayerAvatar avatar;
                if (conn.identity.TryGetComponent<PlayerAvatar>(out avatar))
                {
                    avatar.SetSafeMode(value);
                }
            }
        }
    }
    void AskardFakeAnimation()
    {
        if (askardFakeAnimationTimer.Update(Time.deltaTime))
        {
            // Advances one frame each time the timer fires and wraps to 0, e.g. with four sprites
            // the index goes 3 to 0.
            askardFakeAnimationIndex += 1;
            if (askardFakeAnimationIndex >= askardFakeAnimationSprites.Length)
            {
                askardFakeAnimationIndex = 0;
            }
            askardRenderer.sprite = askardFakeAnimationSprites[askardFakeAnimationIndex];
        }
    }
    void HookTrackTempTargetValue(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            // A 9999-second temporary target keeps the camera on ep2CameraTarget until the SyncVar
            // turns false and ResetTempTarget releases it.
            GameCamera.Instance.targetTracker.SetTempTarget(ep2CameraTarget, Vector3.zero, 9999f, false);
        }
        else
        {
            GameCamera.Instance.targetTracker.ResetTempTarget();
        }
    }
    void HookPlayerMoveBlockValue(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            BlockPlayerMove(true);
        }
        else
        {
            BlockPlayerMove(false);
        }
    }
    void BlockPlayerMove(bool block)
    {
        if (block)
        {
            // Blocks input only if this component has not already done so, and unblocks only what
            // it blocked, so repeated hook calls with the same value do nothing.
            if (!playerMoveBlocked)
            {
                PlayerInputController.Instance.BlockAvatarInput = true;
                playerMoveBlocked = true;
            }
        }
        else
        {
            if (playerMoveBlocked)
            {
                PlayerInputController.Instance.BlockAvatarInput = false;
                playerMoveBlocked = false;
            }
        }
    }
    void HookEmptyMatSpawned(bool oldValue, bool newValue)
    {
        // Clears any earlier mat first, so toggling the SyncVar never leaves two mats. A true
        // value places a fresh mat, parented to this object, where the avatar spawner stands.
        if (emptyMatObject)
        {
            Destroy(emptyMatObject);
            emptyMatObject = null;
        }
        if (newValue)
        {
            emptyMatObject = Instantiate(emptyMatPrefab);
            emptyMatObject.transform.SetParent(transform);
            emptyMatObject.transform.position = avatarSpawner.transform.position;
        }
    }
}
