/*
 * Runs a boss encounter on a Mirror server and mirrors its presentation on clients. A client
 * interaction sends a command, and the server checks that every player is close by. It then spawns
 * and scales the boss and plays an intro coroutine before enabling the boss AI. The boss AI calls
 * back into this spawner when its death sequence starts and ends, and those callbacks hand out
 * per-player rewards and revive dead teammates. ClientRpcs drive the camera, letterbox, music and
 * HP bar on each client. The synced playerPrevent flag tells each client whether to keep its local
 * player inside the arena rectangle.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class SeedBossSpawner : NetworkBehaviour, IRandomID
{
    /// <summary>
    /// Offset from the spawner's position where the boss is instantiated; it is drawn as the red
    /// gizmo.
    /// </summary>
    public Vector2 spawnOffset = Vector2.zero;
    [Header("Spawner")]
    public BossEnvironment environment;

    /// <summary>
    /// Only the sign is used, to aim the boss right (positive) or left (negative). Unity's
    /// Mathf.Sign returns 1 for zero, so 0 also faces right.
    /// </summary>
    public float defaultDirection = 1f;
    /// <summary>
    /// Assigned through SetRandomID. It is passed on to the boss and added to each player's
    /// RandomID to seed the sephirite rewards.
    /// </summary>
    public int RandomID { get; private set; }

    /// <summary>
    /// Moves None, then Spawned in CmdSpawnBoss, then EndBattle on a wipe or when the death
    /// sequence ends. Nothing here returns it to None, so each spawner instance starts at most one
    /// fight.
    /// </summary>
    private ESpawnState spawnState = ESpawnState.None;
    public FMODUnity.EventReference bossBgmEvent;

    /// <summary>
    /// Editor-only markers: the reward point in the current gizmo colour, the spawn point in red,
    /// and the arena box in yellow. For lb (-5,-3) and rt (5,3), the cube is centred on the spawner
    /// with size (10,6).
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position + (Vector3)bossRewardPosition, 0.15f);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + (Vector3)spawnOffset, 0.15f);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt) / 2f, playerPreventArea_rt - playerPreventArea_lb);
    }

    private void Update()
    {
        // Wipe check. When the number of connections whose avatar is dead equals the connection
        // count, the battle ends and the HP bar closes on clients. With zero connections the
        // counts are both 0, so this also triggers.
        if (isServer)
        {
            if (spawnState == ESpawnState.Spawned)
            {
                int deadPlayerCount = 0;
                foreach (var item in NetworkServer.connections)
                {
                    if (item.Value.identity.GetComponent<PlayerAvatar>().IsDead)
                    {
                        deadPlayerCount++;
                    }
                }

                if (NetworkServer.connections.Count == deadPlayerCount)
                {

                    Debug.Log("GameOver");
                    spawnState = ESpawnState.EndBattle;
                    RpcStopBattle();
                }
            }
        }

        // Arena confinement runs per client, for the avatar the camera observes. It only clamps
        // once the player is already inside the rectangle. A player who is outside while
        // playerPrevent is true is left alone until they walk in.
        if (isClient)
        {
            if (GameCamera.Instance)
            {
                var myPlayer = GameCamera.Instance.Observer;
                if (myPlayer)
                {
                    if (playerPrevent && !myPlayer.IsDead)
                    {
                        var playerPos = myPlayer.transform.position;
                        var bossArenaLB = (Vector2)transform.position + playerPreventArea_lb;
                        var bossArenaRT = (Vector2)transform.position + playerPreventArea_rt;

                        if (playerPos.x >= bossArenaLB.x &&
                            playerPos.y >= bossArenaLB.y &&
                            playerPos.x <= bossArenaRT.x &&
                            playerPos.y <= bossArenaRT.y &&
                            hasPlayerPrevented == false)
                        {
                            // Confinement slot 1 is used here, in OnDestroy and by the boss in
                            // SpawnBoss, so the reset calls must use the same slot.
                            myPlayer.TopdownRigidbody.PreventPosition(1, bossArenaLB, bossArenaRT);
                            hasPlayerPrevented = true;
                            // Returning skips nothing else in this frame, and hasPlayerPrevented
                            // stops the clamp from being reapplied every frame.
                            return;
                        }
                    }
                    else if (hasPlayerPrevented)
                    {
                        myPlayer.TopdownRigidbody.ResetPreventPosition(1);
                        hasPlayerPrevented = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releases the local clamp if the spawner is destroyed while the player is still confined, so
    /// the player is not left restricted.
    /// </summary>
    private void OnDestroy()
    {
        if (hasPlayerPrevented)
        {
            if (GameCamera.Instance)
            {
                var myPlayer = GameCamera.Instance.Observer;
                if (myPlayer)
                {
                    myPlayer.TopdownRigidbody.ResetPreventPosition(1);
                }
            }
        }
    }

    [Header("Boss")]
    public SocialIDEntity bossSocialID;
    /// <summary>
    /// Percentage added to the boss's maximum HP, so 50 means half again.
    /// </summary>
    public float hpBonusPercent;
    /// <summary>
    /// Truncated to int when added as an AllDamageBonus stat, so 12.9 becomes 12.
    /// </summary>
    public float damageBonusPercent;

    /// <summary>
    /// Entry point for an interaction. Actors without a PlayerAvatar are ignored; otherwise the
    /// request goes to the server.
    /// </summary>
    public void SpawnBoss(GameObject actor)
    {
        if (actor.TryGetComponent<PlayerAvatar>(out var player))
        {
            CmdSpawnBoss(player);
        }
    }

    /// <summary>
    /// requiresAuthority is false, so any client may send it, not only the owner of this object.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdSpawnBoss(PlayerAvatar player)
    {
        // Only the first accepted request starts the fight. Setting Spawned before spawning makes
        // later commands fall through.
        if (spawnState == ESpawnState.None)
        {
            var canStart = true;
            foreach (var item in PlayerSpawner.MultiplayerList)
            {
                // A player more than 10 units from the spawner blocks the start. The state stays
                // None, so the same interaction can be retried once everyone gathers.
                if (Vector2.Distance(transform.position, item.transform.position) > 10)
                {
                    canStart = false;
                    break;
                }
            }

            if (canStart)
            {
                DungeonManager.Instance.ClearBossSkipVote();
                spawnState = ESpawnState.Spawned;
                playerPrevent = true;

                SpawnBoss();

                // The intro coroutine is started with skipping allowed, and its handle is kept in
                // currentEnterCoroutine.
                currentEnterCoroutine = StartCoroutine(EnterEventCoroutineServerside(player, true));
                // Clients move their observed avatar to the challenger's position when the intro
                // starts.
                RpcHelloBegin(player.transform.position);
            }
        }
    }

    [Header("Hp Bar")]
    public UI_BossHPBar bossHpBarPrefab;
    private UI_BossHPBar bossHPBar;
    private void SpawnBoss()
    {
        var spawnPos = transform.position + (Vector3)spawnOffset;
        var bossObj = Instantiate(bossSocialID.avatarPrefab, spawnPos, Quaternion.identity);
        NetworkServer.Spawn(bossObj);
        var boss = bossObj.GetComponent<UnitAvatar>();
        boss.showHPBarWhenDamaged = false;
        // Made untargetable for the intro; the matching increment happens in
        // EnterEventCoroutineServerside when the intro ends unskipped.
        boss.NetworkcanBeTarget--;
        boss.Aim(spawnPos + Vector3.right * Mathf.Sign(defaultDirection));
        boss.SetRandomID(RandomID);

        boss.NetworkmaxHp += boss.maxHp * ((NetworkServer.connections.Count - 1) * 0.9f);
        boss.NetworkmaxHp = boss.maxHp + boss.maxHp * (hpBonusPercent / 100);
        // hp is zeroed here, and the HealPercent(100) call below refills it after every maximum-HP
        // adjustment has been applied.
        boss.Networkhp = 0;

        boss.AddCustomStat(ECustomStat.AllDamageBonus, (int)damageBonusPercent);

        //난이도 1로 진행했어도 데미지 증가
        //20%*60%=12%
        if (NetworkServer.connections.Count > 1)
        {
            // Adds 12 per extra connection. For example, 3 connections give 12 × 2 = 24 on top of
            // the other damage bonuses.
            boss.AddCustomStat(ECustomStat.AllDamageBonus, 12 * (NetworkServer.connections.Count - 1));
        }

        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out int extraBossDamageBonusPercent))
        {
            boss.AddCustomStat(ECustomStat.AllDamageBonus, extraBossDamageBonusPercent);
        }

        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out int extraBossHpBonusPercent))
        {
            // The 100f keeps the division fractional, so a stored value of 50 scales maxHp by 1.5
            // rather than by 1.
            boss.NetworkmaxHp = boss.maxHp + boss.maxHp * (extraBossHpBonusPercent / 100f);
        }

        boss.HealPercent(100, true);

        //add player prevent area for boss movement
        var bossArenaLB = (Vector2)transform.position + playerPreventArea_lb;
        var bossArenaRT = (Vector2)transform.position + playerPreventArea_rt;
        // The boss is confined with the same rectangle and slot as the players, unless
        // bossPreventAreaEnabled is turned off.
        if (bossPreventAreaEnabled)
        {
            boss.TopdownRigidbody.PreventPosition(1, bossArenaLB, bossArenaRT);
        }

        var bossAI = boss.GetComponent<UnitAI_BossBasic>();
        // A BOSSPATTERN value above 0 enables hard patterns on both the AI and any
        // IHardPatternUnit on it. If the key is absent, hard patterns are switched off.
        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("BOSSPATTERN", out int hardPatternActivate))
        {
            bossAI.NetworkhardPatternActivated = hardPatternActivate > 0;
            if (bossAI.TryGetComponent<IHardPatternUnit>(out var hardPatternController))
            {
                hardPatternController.HardPatternActivated = hardPatternActivate > 0;
            }
        }
        else bossAI.NetworkhardPatternActivated = false;

        // Without an npcRole, an empty role name is passed instead of dereferencing null.
        if (bossSocialID.npcRole != null)
            bossAI.SetSocialID(bossSocialID.name, bossSocialID.aName.key, bossSocialID.personality, bossSocialID.alignment, bossSocialID.npcRole.name,
                               bossSocialID.proceduralMerchantType, bossSocialID.startingMoney, bossSocialID.startingItems);
        else
            bossAI.SetSocialID(bossSocialID.name, bossSocialID.aName.key, bossSocialID.personality, bossSocialID.alignment, string.Empty,
                               bossSocialID.proceduralMerchantType, bossSocialID.startingMoney, bossSocialID.startingItems);

        // Registers the server callbacks that the AI invokes at the start and the end of its death
        // sequence.
        bossAI.ActivateDramaticDie(environment, ServerBeginBossDramaticDie, ServerEndBossDramaticDie);
        // The AI stays disabled and the boss invulnerable until the intro coroutine finishes.
        bossAI.enabled = false;
        bossAI.ignoreDifferentRoom = false;

        boss.StartInvulnerable();

        // Both references are SyncVars, which lets the client RPCs below reach the boss transform
        // and AI.
        bossObject = boss;
        this.bossAI = bossAI;
    }
    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    [Header("Skip")]
    private Coroutine currentEnterCoroutine;
    /// <summary>
    /// skippable is true only while the intro action plays. If skipped is true once the action
    /// ends, the coroutine leaves out the battle-start steps.
    /// </summary>
    private bool skippable = false, skipped = false;

    [Server]
    private void ServerBeginBossDramaticDie()
    {
        DungeonManager.Instance.ClearBossSkipVote();
        RpcByeBegin();
    }

    [Server]
    private void ServerEndBossDramaticDie()
    {
        // Ends the fight and sends the synced flag that makes every client release its arena
        // clamp.
        spawnState = ESpawnState.EndBattle;
        playerPrevent = false;
        var p1 = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabResource);
        var p2 = Resources.Load<GameObject>("Sephirite/" + tabletSephiritePrefabResource);
        var dicePrefab = Resources.Load<GameObject>("Dice");
        var sapphirePrefab = Resources.Load<GameObject>("Sapphire");

        // Counts how many sephirite prefabs loaded, from 0 to 2. Each player's items are laid out
        // on a dice-aligned pattern of that many points.
        int rewardItemCount = 0;
        if (p1) rewardItemCount++;
        if (p2) rewardItemCount++;

        if (enableReward)
        {
            foreach (var con in NetworkServer.connections)
            {
                GameObject playerGameObject = null;
                if (con.Value != null && con.Value.identity != null)
                {
                    playerGameObject = con.Value.identity.gameObject;
                }

                // A connection without an identity still gets the main sephirite, seeded with
                // RandomID alone. It gets no tablet, dice or sapphires, because those need
                // pAvatar.
                var seedNumber = 0;
                var pAvatar = (PlayerAvatar)null;
                if (playerGameObject)
                {
                    pAvatar = playerGameObject.GetComponent<PlayerAvatar>();
                    seedNumber = pAvatar.RandomID;
                }

                if (p1)
                {
                    var p1go = Instantiate(p1, transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(rewardItemCount, 0) * 2.5f, Quaternion.identity);
                    p1go.GetComponent<Sephirite>().Initialize(RandomID + seedNumber);
                    //connection objectowner 설정해야 RPC function 실행가능
                    NetworkServer.Spawn(p1go, playerGameObject);
                }
                if (p2 && pAvatar && pAvatar.GetCustomStat(ECustomStat.TABLET) > 0)
                {
                    // The tablet takes pattern point 1 when the main sephirite exists, and point 0
                    // otherwise, so the two never overlap.
                    var p2go = Instantiate(p2, transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(rewardItemCount, p1 ? 1 : 0) * 2.5f, Quaternion.identity);
                    // The +100 keeps the tablet's seed apart from the main sephirite seed for the
                    // same player.
                    p2go.GetComponent<Sephirite>().Initialize(RandomID + seedNumber + 100);
                    //connection objectowner 설정해야 RPC function 실행가능
                    NetworkServer.Spawn(p2go, playerGameObject);
                }

                if (pAvatar)
                {
                    // Each extra die is worth 1 and targets its owner. It scatters within radius 2
                    // of the reward point, raised by 0.125, and is launched with a random force.
                    var extraDiceAmount = pAvatar.GetCustomStatUnsafe("BOSSREWARDDICE");
                    for (int i = 0; i < extraDiceAmount; i++)
                    {
                        var extraDice = Instantiate(dicePrefab, transform.position + (Vector3)bossRewardPosition + (Vector3)Random.insideUnitCircle * 2 + new Vector3(0, 0.125f), Quaternion.identity);
                        var extraDiceComp = extraDice.GetComponent<Dice>();
                        extraDiceComp.target = pAvatar;
                        extraDiceComp.amount = 1;
                        extraDiceComp.AddPhysicalForce(Random.insideUnitCircle * 3f * 1.8f, Random.Range(6f, 11f));
                        NetworkServer.Spawn(extraDice, playerGameObject);
                    }
                }
            }
        }

        if (sapphireRewardAmount > 0)
        {
            foreach (var con in NetworkServer.connections)
            {
                GameObject playerGameObject = null;
                if (con.Value != null && con.Value.identity != null)
                {
                    playerGameObject = con.Value.identity.gameObject;
                }

                var pAvatar = (PlayerAvatar)null;
                if (playerGameObject)
                {
                    pAvatar = playerGameObject.GetComponent<PlayerAvatar>();
                }

                // Sapphire pickups go only to avatars that carry a PlayerSpawner. The run total is
                // raised by the full amount at once, alongside the spawned pickups.
                if (sapphirePrefab && sapphireRewardAmount > 0 && pAvatar && pAvatar.TryGetComponent<PlayerSpawner>(out var playerSpawner))
                {
                    for (int i = 0; i < sapphireRewardAmount; i++)
                    {
                        var sapphire = Instantiate(sapphirePrefab, transform.position + (Vector3)bossRewardPosition + (Vector3)Random.insideUnitCircle * 2 + new Vector3(0, 0.125f), Quaternion.identity);
                        var sapphireComp = sapphire.GetComponent<Dice>();
                        sapphireComp.target = pAvatar;
                        sapphireComp.AddPhysicalForce(Random.insideUnitCircle * 3f * 1.8f, Random.Range(6f, 11f));
                        NetworkServer.Spawn(sapphire, playerGameObject);
                    }

                    playerSpawner.NetworksapphireInRun = playerSpawner.sapphireInRun + sapphireRewardAmount;
                }
            }
        }


        // In multiplayer, dead players are revived with 1f only when at least one player survived.
        // A full wipe revives no one.
        if (PlayerSpawner.MultiplayerList.Count > 1)
        {
            var deadPlayer = new System.Collections.Generic.List<PlayerAvatar>();
            bool isEveryoneDead = true;
            foreach (var item in NetworkServer.connections)
            {
                GameObject playerGameObject = null;
                if (item.Value != null && item.Value.identity != null)
                {
                    playerGameObject = item.Value.identity.gameObject;
                }

                if (playerGameObject)
                {
                    var player = playerGameObject.GetComponent<PlayerAvatar>();
                    if (player)
                    {
                        if (player.IsDead == false)
                        {
                            isEveryoneDead = false;
                        }
                        else deadPlayer.Add(player);
                    }
                }
            }

            if (!isEveryoneDead && deadPlayer.Count > 0)
            {
                foreach (var item in deadPlayer)
                {
                    item.Revive(1f);
                }
            }
        }

        // Closes the death cutscene and HP bar on clients, then shows the chapter reward object.
        RpcByeEnd();
        RpcReward();
    }

    [ClientRpc]
    private void RpcReward()
    {
        // The reward object is optional; spawners without one skip activation.
        if (chapter3RewardObject)
        {
            chapter3RewardObject.SetActive(true);
        }
    }

    IEnumerator EnterEventCoroutineServerside(UnitAvatar challenger, bool isSkippable)
    {
        // The 0.5 s wait runs before skipping is allowed, and skipped is reset so a previous value
        // has no effect.
        yield return new WaitForSeconds(0.5f);
        if (isSkippable) this.skippable = true;
        skipped = false;

        yield return bossAI.EnterAction(challenger);
        this.skippable = false;

        yield return new WaitForSeconds(0.15f);

        // The battle starts only when the intro was not skipped. Targetability is restored, the
        // intro UI is closed, the AI is enabled and invulnerability ends, and then clients open
        // the HP bar.
        if (skipped == false)
        {
            bossObject.NetworkcanBeTarget++;
            RpcHelloEnd(false);
            bossAI.enabled = true;
            bossObject.StopInvulnerable();
            RpcStartBattle();
        }

        currentEnterCoroutine = null;
    }

    [ClientRpc]
    private void RpcStartBattle()
    {
        ClientOpenBossHPBar();
    }

    [ClientRpc]
    private void RpcStopBattle()
    {
        ClientCloseBossHPBar();
    }

    [Header("Prevent Area")]
    public bool bossPreventAreaEnabled = true;


    //ClientSideRpcFunctions
    #region Client
    [ClientRpc]
    private void RpcHelloBegin(Vector3 position)
    {
        // Cutscene start: music stops, combat switches to peace mode, the camera follows the boss
        // for 999, and the boss panel and letterbox open.
        SoundManager.Instance.StopBGM();

        CombatManager.Instance.PeaceMode = true;
        GameCamera.Instance.Observer.GetComponent<UnitAvatar>().ReqSetPosition(position);
        GameCamera.Instance.targetTracker.SetTempTarget(bossObject.transform, Vector2.up * 1f, 999f);

        UIManager.Instance.GetElement<UI_BossPanel>().Open();
        ClientOpenLetterbox();
    }

    [ClientRpc]
    private void RpcHelloEnd(bool skipped)
    {
        CombatManager.Instance.PeaceMode = false;
        GameCamera.Instance.targetTracker.ResetTempTarget();

        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        ClientCloseLetterBox();

        SoundManager.Instance.PlayBGM(bossBgmEvent);

        // Records per boss name that this save has met the boss.
        SaveManager.Current.SetBool("BossMet_" + bossSocialID.name, true);
    }

    [ClientRpc]
    private void RpcByeBegin()
    {
        Debug.Log("보스 사망 연출 시작");
        // The camera boundary restriction is reset with 3 for the death cutscene. A pause panel
        // that is already open is closed, because the letterbox blocks pausing while it is shown.
        GameCamera.Instance.targetTracker.ResetBoundaryRestriction(3);
        GameCamera.Instance.targetTracker.SetTempTarget(bossObject.transform, Vector2.up * 1f, 999);
        if (UIManager.Instance.GetElement<UI_PausePanel>().IsOpened)
        {
            UIManager.Instance.GetElement<UI_PausePanel>().Close();
        }
        UIManager.Instance.GetElement<UI_BossPanel>().Open();
        ClientOpenLetterbox();
    }

    [ClientRpc]
    private void RpcByeEnd()
    {
        Debug.Log("보스 사망 연출 종료");
        GameCamera.Instance.targetTracker.ResetTempTarget();

        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        ClientCloseLetterBox();

        ClientCloseBossHPBar();
    }

    [Client]
    private void ClientOpenLetterbox()
    {
        UIManager.Instance.GetElement<UI_EventLetterBox>().Open();
        // Pausing stays blocked while the letterbox is open; ClientCloseLetterBox re-enables it,
        // so these two calls must stay paired.
        UIManager.Instance.SetAllowPausePanelOpening(false);
    }

    [Client]
    private void ClientCloseLetterBox()
    {
        UIManager.Instance.GetElement<UI_EventLetterBox>().Close();
        UIManager.Instance.SetAllowPausePanelOpening(true);
    }

    [Client]
    protected virtual void ClientOpenBossHPBar()
    {
        if (!bossHpBarPrefab) return;
        // The HP bar is parented under the HUD root. Sibling index 0 puts it first among its
        // siblings, so later HUD elements render over it.
        bossHPBar = Instantiate(bossHpBarPrefab, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).transform);
        if (bossHPBar != null)
        {
            bossHPBar.transform.SetSiblingIndex(0);
            // The bar and the AI are linked both ways, so each can update the other.
            bossHPBar.SetBossAI(bossAI);
            bossHPBar.Open();
            bossAI.SetHpBar(bossHPBar);
        }
    }

    [Client]
    protected virtual void ClientCloseBossHPBar()
    {
        // This is called from both RpcStopBattle and RpcByeEnd. Clearing the reference makes the
        // second call do nothing.
        if (bossHPBar != null)
        {
            bossHPBar.Hide();
            bossHPBar = null;
        }
    }

    #endregion

    [Header("Reward")]
    public Vector2 bossRewardPosition = new Vector2(0, 0);
    public bool enableReward = true;
    public int sapphireRewardAmount = 2;
    public string sephiritePrefabResource = "Sephirite_Huge";
    public string tabletSephiritePrefabResource = "Sephirite_Tablet";


    [SyncVar] public UnitAvatar bossObject;
    [SyncVar] public UnitAI_BossBasic bossAI;

    [Header("Chapter3 Reward")]
    public GameObject chapter3RewardObject;
    /// <summary>
    /// Lower-left and upper-right corners as offsets from the spawner. The containment test needs
    /// lb to be no greater than rt on both axes, or no position counts as inside.
    /// </summary>
    public Vector2 playerPreventArea_lb;
    public Vector2 playerPreventArea_rt;
    /// <summary>
    /// Set by the server when the fight starts and cleared when the death sequence ends; clients
    /// clamp their own player while it is true.
    /// </summary>
    [SyncVar] public bool playerPrevent;
    /// <summary>
    /// A local per-client record that the clamp in slot 1 is currently applied.
    /// </summary>
    public bool hasPlayerPrevented;

    private enum ESpawnState
    {
        None,
        Spawned,
        EndBattle
    }
}
