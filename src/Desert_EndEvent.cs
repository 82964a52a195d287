/*
 * Plays the scripted end of the desert chapter around a seed, from the moment every player reaches
 * the seed room until all players are killed. After a two-second delay, the server's Update sets
 * cutScenePhase to 1 once every live player has loaded onto the seed floor and stands above this
 * object. On clients, SyncCutScenePhase then runs ScenarioCoroutine, a fixed timeline of camera
 * moves, flashes, sounds, room swaps and speech. The server raises the phase to 2, which starts
 * drain effects in clients' Update, and then to 3, which stops them.
 */
using System.Collections;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Desert_EndEvent : NetworkBehaviour
{
    public string seedRoomName = "Desert_SeedRoom";
    [SyncVar(hook = "SyncCutScenePhase")]
    public int cutScenePhase;
    /// <summary>
    /// Assigning through this property instead of the field marks the value dirty for Mirror to
    /// send and passes SyncCutScenePhase as its hook.
    /// </summary>
    public int NetworkcutScenePhase { get => cutScenePhase; set => GeneratedSyncVarSetter(value, ref cutScenePhase, 1uL, SyncCutScenePhase); }

    public Transform cameraTarget;

    /// <summary>
    /// Starts at 0.1 s between drain bursts and is shortened in Update while phase 2 lasts.
    /// </summary>
    public Timer drainFxIntervalTimer = new Timer(0.1f);
    [Header("Drain")]
    public AskardExecutionFx drainFxPrefab;
    public StudioEventEmitter drainStartSoundEvent;
    [Header("Catch")]
    public GameObject rootPrefab;
    public StudioEventEmitter treeSpeechSoundEvent;
    public StudioEventEmitter treeMiracleSoundEvent;

    public EventReference hitSound;
    public Animator2D_Basic askardCatchFxObj;
    public Animator2D_Basic askardExplosionFxObj;

    [Header("Room")]
    public GameObject seedRoom;
    public GameObject treeRoom;
    [Header("Actors")]
    public Transform seed;
    public Animator2D_Basic askard;
    public SpriteRenderer askardShadow;

    [Header("Dialogue")]
    public LocalizedString qliphothSaying = new LocalizedString("Talk_Chapter01_Qliphoth_01");
    public LocalizedString askardName = new LocalizedString("askard");
    public LocalizedString askardSaying1 = new LocalizedString("askard");
    public LocalizedString askardSaying2 = new LocalizedString("askard");
    public LocalizedString askardSaying3 = new LocalizedString("askard");
    /// <summary>
    /// Set near the end of ScenarioCoroutine; the REVIVED to ATTACK transition polls it.
    /// </summary>
    Trigger askardTrigger = new Trigger();

    IEnumerator Start()
    {
        // Askard stays hidden until the scenario activates it.
        askard.gameObject.SetActive(false);
        
        // IDLE moves to REVIVED with no condition; REVIVED moves to ATTACK only after
        // askardTrigger is set.
        var transitionMetadataList = new System.Collections.Generic.List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "REVIVED", new FSMTransitionCriteria(() =>
            {
                return true;
            })
            , true),
            new FSMTransitionMetadata("REVIVED", "ATTACK", new FSMTransitionCriteria(() =>
            {
                return askardTrigger.IsTriggered();
            }), false),
        };
        askard.SetTransition(transitionMetadataList);

        yield return new WaitForSeconds(2.0f);
        // Until this flag is set two seconds after Start, Update counts players but never starts
        // the scene.
        movementCheck = true;
    }

    private Coroutine scenarioCoroutine;

    private bool movementCheck;
    void Update()
    {
        if (isServer)
        {
            if (cutScenePhase == 0)
            {
                // Without a floor named seedRoomName, the player check is skipped for this frame.
                FloorData floorData = DungeonManager.Instance.FindFloorByName(seedRoomName);

                if (floorData != null)
                {
                    int i = 0;
                    int i2 = 0;
                    foreach (var p in PlayerSpawner.MultiplayerList)
                    {
                        if (p != false)
                        {
                            ++i;
                            // i counts live players, and i2 counts those among them that are on
                            // the seed floor, done loading and above this object's y.
                            if (p.PlayerAvatar.currentFloorGuid == floorData.guid && p.PlayerAvatar.loadingScreenType == -1 && p.transform.position.y > this.transform.position.y)
                            {
                                ++i2;
                            }
                        }
                    }
                    if (movementCheck)
                    {
                        // Every player must qualify. With 3 live players and 2 in place, 3 <= 2
                        // fails. The i > 0 check stops an empty list from passing as 0 <= 0.
                        if (i > 0 && i <= i2)
                        {
                            DungeonManager.Instance.NetworkvictoryType = 2;
                            // Clients react to phase 1 in SyncCutScenePhase; once the phase leaves
                            // 0, this check no longer runs.
                            NetworkcutScenePhase = 1;
                        }
                    }
                }
            }
        }
        if (isClient)
        {
            if (cutScenePhase == 2)
            {
                // Each time the timer reports an elapsed interval, one effect is spawned per live
                // player.
                if (drainFxIntervalTimer.Update(Time.deltaTime))
                {
                    foreach (var player in PlayerSpawner.MultiplayerList)
                    {
                        if (player != false)
                        {
                            // Each effect spawns at the player's body height and then flies to
                            // just above the seed.
                            var drainFx = Instantiate(drainFxPrefab, player.transform.position + Vector3.up * player.PlayerAvatar.TopdownRigidbody.YPosition, Quaternion.identity);
                            drainFx.SetMove(seed.position + Vector3.up * 0.5f);
                            // The interval shrinks by 10% for each spawned effect and never drops
                            // below 0.075 s: 0.1, then 0.09, then 0.081, then 0.0729, which is
                            // clamped to 0.075.
                            drainFxIntervalTimer.time = drainFxIntervalTimer.time * 0.9f;
                            drainFxIntervalTimer.time = Mathf.Clamp(drainFxIntervalTimer.time, 0.075f, 99.0f);
                        }
                    }
                }
            }

            // Once ActivateAskardShadow enables the renderer, its alpha rises toward 1 by one unit
            // per second; starting from 0, it is opaque after one second.
            if(askardShadow.enabled)
            {
                if(askardShadow.color.a < 1.0f)
                {
                    var color = askardShadow.color;
                    color.a = Mathf.MoveTowards(color.a, 1.0f, Time.deltaTime);
                    askardShadow.color = color;
                }
            }
        }
    }

    /// <summary>
    /// Only a change to 1 does anything. A scenario that is already running is stopped and
    /// restarted, so two timelines never overlap.
    /// </summary>
    void SyncCutScenePhase(int oldValue, int newValue)
    {
        if (newValue == 1)
        {
            if (scenarioCoroutine != null)
            {
                StopCoroutine(scenarioCoroutine);
            }
            scenarioCoroutine = StartCoroutine(ScenarioCoroutine());
        }
    }

    /// <summary>
    /// Timeline played on each peer that gets the hook. Steps inside isServer blocks, such as
    /// changing the phase, snaring players and killing them, happen only where this peer is also
    /// the server. Everything else is local presentation.
    /// </summary>
    IEnumerator ScenarioCoroutine()
    {
        SwitchManager.SetDestinySwitch("Chapter1Clear", true, false);

        // Quest progress is updated only for this peer's own player.
        PlayerLocalDataStorage playerLocalDataStorage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
        if (playerLocalDataStorage != false)
        {
            playerLocalDataStorage.UpdateMainQuestProgress();
        }

        UIManager.Instance.GetElement<UI_BossPanel>().Open();
        yield return new WaitForSeconds(1.5f);
        GameCamera.Instance.targetTracker.CreateCameraShaking(seed.position, EShakeCameraType.Impact, new Vector2(0, 0.5f), 0.25f, 1f);
        if (isServer)
        {
            foreach (var p in PlayerSpawner.MultiplayerList)
            {
                if (p != false)
                {
                    p.PlayerAvatar.StartSnare();
                    // The RPC is sent once per live player, and each call shows the emoji over
                    // every player.
                    RpcCreateEmoji(UnitAvatar.EEmoji.Surprise);
                }
            }
        }
        UIManager.Instance.GetElement<UI_HitWarning>().Open();
        if (!hitSound.IsNull)
        {
            RuntimeManager.PlayOneShot(hitSound);
        }
        yield return new WaitForSeconds(2.0f);
        // The camera stays on cameraTarget until ResetTempTarget near the end.
        GameCamera.Instance.targetTracker.SetTempTarget(cameraTarget, Vector3.zero, 9999.0f, false);
        yield return new WaitForSeconds(1.5f);
        GameCamera.Instance.glitch.Play(2);
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(qliphothSaying.ToString(), 3);
        if (treeSpeechSoundEvent != null)
        {
            treeSpeechSoundEvent.Play();
        }
        yield return new WaitForSeconds(4.0f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 0, 0, 0.25f), 0.25f);
        if (drainStartSoundEvent != null)
        {
            drainStartSoundEvent.Play();
        }
        yield return new WaitForSeconds(0.25f);
        if (isServer)
        {
            // Phase 2 starts the drain effects in every client's Update.
            NetworkcutScenePhase = 2;
        }
        GameCamera.Instance.glitch.Play(0);
        yield return new WaitForSeconds(3f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0.298f, 0.988f, 0.78f, 0.281f), 1);

        // The seed room and tree room are swapped back and forth, with gaps of 1, 0.125, 0.0625
        // and 0.4375 s, to make a flicker.
        seedRoom.SetActive(false);
        treeRoom.SetActive(true);
        yield return new WaitForSeconds(1f);
        seedRoom.SetActive(true);
        treeRoom.SetActive(false);
        yield return new WaitForSeconds(0.125f);
        seedRoom.SetActive(false);
        treeRoom.SetActive(true);
        yield return new WaitForSeconds(0.0625f);
        seedRoom.SetActive(true);
        treeRoom.SetActive(false);
        yield return new WaitForSeconds(0.4375f);
        seedRoom.SetActive(false);
        treeRoom.SetActive(true);

        if (isServer)
        {
            // Phase 3 stops the drain effects, because Update spawns them only in phase 2.
            NetworkcutScenePhase = 3;
        }

        yield return new WaitForSeconds(0.25f);
        seedRoom.SetActive(true);
        treeRoom.SetActive(false);
        yield return new WaitForSeconds(3f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0.298f, 0.988f, 0.78f, 0.281f), 0.25f);
        if (treeMiracleSoundEvent != null)
        {
            treeMiracleSoundEvent.Play();
        }
        yield return new WaitForSeconds(1.0f);
        GameCamera.Instance.targetTracker.CreateCameraShaking(seed.position, EShakeCameraType.Continous, new Vector2(0.125f, 0.125f), 2f, 1f);
        askard.gameObject.SetActive(true);
        yield return new WaitForSeconds(5.0f);
        // Each of the three lines appears 3 or 4 s after the previous one, slightly to the right
        // of Askard.
        UIManager.Pool.Spawn<UI_SpeechBubble>(askard.transform.position + Vector3.right * 0.25f)
            .Initialize(1.5f, askardName.ToString(), askardSaying1.ToString(), 2.5f, true);
        yield return new WaitForSeconds(3.0f);
        UIManager.Pool.Spawn<UI_SpeechBubble>(askard.transform.position + Vector3.right * 0.25f)
            .Initialize(1.5f, askardName.ToString(), askardSaying2.ToString(), 2.5f, true);
        yield return new WaitForSeconds(4.0f);
        UIManager.Pool.Spawn<UI_SpeechBubble>(askard.transform.position + Vector3.right * 0.25f)
            .Initialize(1.5f, askardName.ToString(), askardSaying3.ToString(), 2.5f, true);
        yield return new WaitForSeconds(3.0f);
        // Lets the animator's REVIVED to ATTACK transition fire.
        askardTrigger.SetValue(true);
        yield return new WaitForSeconds(1.5f);

        var player = CombatManager.Instance.CurrentPlayer;
        // Both effects are placed at this peer's own player, raised to its body height plus 0.25.
        askardCatchFxObj.transform.position = player.transform.position + new Vector3(0, player.TopdownRigidbody.YPosition + 0.25f, 0);
        askardExplosionFxObj.transform.position = player.transform.position + new Vector3(0, player.TopdownRigidbody.YPosition + 0.25f, 0);
        askardCatchFxObj.gameObject.SetActive(true);
        GameCamera.Instance.targetTracker.CreateCameraShaking(seed.position, EShakeCameraType.Continous, new Vector2(0.125f, 0.125f), 5.0f, 1f);
        yield return new WaitForSeconds(1.5f);
        UIManager.Instance.GetElement<UI_HitWarning>().Open();
        if (!hitSound.IsNull)
        {
            RuntimeManager.PlayOneShot(hitSound);
        }
        yield return new WaitForSeconds(1.5f);
        UIManager.Instance.GetElement<UI_HitWarning>().Open();
        if (!hitSound.IsNull)
        {
            RuntimeManager.PlayOneShot(hitSound);
        }
        yield return new WaitForSeconds(1.1f);
        askardCatchFxObj.gameObject.SetActive(false);
        askardExplosionFxObj.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.4f);
        
        GameCamera.Instance.targetTracker.CreateCameraShaking(seed.position, EShakeCameraType.Impact, new Vector2(0, 0.5f), 0.25f, 1f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(0.278f, 0.004f, 0.004f, 1.0f), 2.0f);

        // The camera is released before players are unsnared and killed.
        GameCamera.Instance.targetTracker.ResetTempTarget();
        if (isServer)
        {
            foreach (var p in PlayerSpawner.MultiplayerList)
            {
                if (p != false)
                {
                    p.PlayerAvatar.StopSnare();
                }
            }
        }
        if (!hitSound.IsNull)
        {
            RuntimeManager.PlayOneShot(hitSound);
        }
        if (isServer)
        {
            foreach (var p in PlayerSpawner.MultiplayerList)
            {
                if (p != false)
                {
                    p.PlayerAvatar.Die(5, null);
                }
            }
        }
        yield return new WaitForSeconds(1f);
        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        // Clearing the handle means a later change to phase 1 does not try to stop a coroutine
        // that has already finished.
        scenarioCoroutine = null;
    }

    [ClientRpc]
    void RpcCreateEmoji(UnitAvatar.EEmoji emoji)
    {
        // Runs on each client and puts the emoji above every player avatar in the list.
        foreach (var p in PlayerSpawner.MultiplayerList)
        {
            if (p != false)
                p.PlayerAvatar.CreateEmoji(emoji);
        }
    }

    /// <summary>
    /// Only enables the renderer; the fade-in itself happens in Update.
    /// </summary>
    public void ActivateAskardShadow()
    {
        askardShadow.enabled = true;
    }
}
