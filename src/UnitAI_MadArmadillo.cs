/*
 * Runs a two-life boss that rides a golem. ActivateDramaticDie spawns the golem on the server. One
 * second later the boss transforms, drops a core that travels to the golem's slot, and hides
 * itself. When the golem dies the boss is thrown out and exposed, and golemReviveTimer or the loss
 * of a life sends it back in. The dramatic death is a coroutine that chains speeches, a second
 * core entry, camera and flash effects, ejection and shutdown, and SkipDramaticDie jumps straight
 * to that end state. Server methods change state, and ClientRpc methods replay the visuals on
 * clients.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_MadArmadillo : UnitAI_BossBasic
{
    [Header("MadArmadillo")]
    public LocalizedString[] stageEnterSpeech;
    public LocalizedString tempScreamSpeech = new LocalizedString("");                      // 갑옷 벗어질 때 던지는 다급한 대사
    public LocalizedString[] deadlySpeech;                                                  // 드라마틱 다이 시작했을 때 갑옷 파괴 -> 데들리 스피치 -> 나오는 대사
    public LocalizedString exitFromGolemSpeech;
    public LocalizedString[] dramaticDieSpeech;                                             // 갑옷 나오고 -> 드라마틱 다이 스피치


    public GameObject emojiPrefab;

    /// <summary>
    /// True while the boss is outside the golem and counting down golemReviveTimer; cleared
    /// whenever it re-enters.
    /// </summary>
    public bool exitFromGolem;
    /// <summary>
    /// Latches the first automatic entry so the one-second golemTimer only triggers it once; reset
    /// to false when a new golem is spawned.
    /// </summary>
    private bool isGolemUsing;
    private Timer golemTimer = new Timer(1f);
    public Timer golemReviveTimer = new Timer(8f);

    public ArmadilloGolemCore golemCorePrefab;
    private GameObject curGolemCore;
    private Unit_MadArmadillo armadillo;

    /// <summary>
    /// Offset from the golem's position to its slot. Ejection places the boss 1.5 units lower, so
    /// its final offset is y = 0.9375 - 1.5 = -0.5625.
    /// </summary>
    private Vector2 golemSlotPos = new Vector2(0f, 0.9375f);
    /// <summary>
    /// Spawn offset of the core from the boss. The x value is multiplied by the facing direction,
    /// so with Direction -1 the core appears at x = +0.15625.
    /// </summary>
    private Vector2 golemCoreCreatePos = new Vector2(-0.15625f, -0.0525f);

    /// <summary>
    /// Synced so that client RPCs below can read the golem and its AI.
    /// </summary>
    [SyncVar]
    public UnitAI_ArmadilloGolem golemAi;
    [SyncVar]
    public Unit_ArmadilloGolem golem;

    /// <summary>
    /// Kept apart from curGolemCore so SkipDramaticDie can destroy only the core created for the
    /// death sequence.
    /// </summary>
    private GameObject golemCore_DramaticDying;

    private Coroutine dramaticDieCoroutine;

    [HideInInspector]
    public bool attachGolemCore_DramaticDie;
    /// <summary>
    /// Holds only the continuous shakes from the death sequence, so a skip can stop them early.
    /// </summary>
    private List<ShakeCamera> shakeCameras = new List<ShakeCamera>();


    /// <summary>
    /// The golem copies this value as its maxLife in ActivateDramaticDie.
    /// </summary>
    public override int Life => 2;
    protected override void Awake()
    {
        base.Awake();

        armadillo = Avatar as Unit_MadArmadillo;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (curGolemCore)
        {
            Destroy(curGolemCore);
            curGolemCore = null;
        }
    }
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if(Avatar.IsDead)
            return;

        // Enters the golem once, one second after a golem AI exists.
        if (golemAi && isGolemUsing == false && golemTimer.Update(Time.deltaTime))
        {
            isGolemUsing = true;
            GoToGolem();
        }

        // After an ejection the boss stays exposed for golemReviveTimer (8 s by default), then
        // becomes invulnerable and climbs back in.
        if (exitFromGolem && golemReviveTimer.Update(Time.deltaTime))
        {
            exitFromGolem = false;
            Avatar.StartInvulnerable();
            GoToGolem();
        }
    }

    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        BossEnvironment_MadArmadillo madEnvironment = environment as BossEnvironment_MadArmadillo;
        if (madEnvironment != null)
        {
            Vector3 pos = madEnvironment.transform.position + madEnvironment.golemHeadPosition;
            var spawner = madEnvironment.GetComponent<BossSpawner>();

            // Parented alongside the boss and spawned through Mirror so clients receive the golem
            // object.
            GameObject golemObj = Instantiate(armadillo.golemPrefab, pos, Quaternion.identity, transform.parent);
            NetworkServer.Spawn(golemObj);

            golem = golemObj.GetComponent<Unit_ArmadilloGolem>();
            golemAi = golemObj.GetComponent<UnitAI_ArmadilloGolem>();

            // Carries the hard pattern flag over to both golem components.
            if (hardPatternActivated)
            {
                golemAi.hardPatternActivated = true;
                golem.HardPatternActivated = true;
            }

            golemAi.armadilloEnvironment = madEnvironment;
            golem.owner = Avatar;
            golem.maxLife = this.Life;
            // Mirrors the boss's remaining lives so the golem's life display matches.
            golem.curLife = this.CurrentLife;
            // The golem gets 14 times the boss's max HP, e.g. 1000 becomes 14000, then is healed
            // to full.
            golemAi.Avatar.maxHp = Avatar.MaxHp * 14;
            golemAi.Avatar.HealPercent(100f, true);
            // Integer bonus from the spawner, e.g. attack 200 with damageBonusPercent 25 gives 200
            // + (int)50 = 250.
            golemAi.Avatar.attack += (int)(golemAi.Avatar.attack * (spawner.damageBonusPercent / 100f));
            golem.AddCustomStat(ECustomStat.DamageReduction, Avatar.GetCustomStat(ECustomStat.DamageReduction));

            // Adds 12 percent all-damage bonus per extra connection, e.g. three connections give
            // 24.
            if(NetworkServer.connections.Count > 1)
                golemAi.Avatar.AddCustomStat(ECustomStat.AllDamageBonus, 12 * (NetworkServer.connections.Count - 1));

            golemAi.SetArea(madEnvironment.BossZoneBottomLeft, madEnvironment.BossZoneTopRight);

            // The boss stays invulnerable and isGolemUsing resets, so the timer in
            // OnAIUpdate_FoundEnemy sends it into the new golem.
            Avatar.StartInvulnerable();
            isGolemUsing = false;
        }
    }

    /// <summary>
    /// Plays indices 0 to 4 of stageEnterSpeech, so the array needs at least five entries or
    /// indexing throws.
    /// </summary>
    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        int idx = 0;

        CreateSpeechBubble(stageEnterSpeech[idx++].key, false, 2.5f, false, null);
        yield return new WaitForSeconds(2.5f);

        CreateSpeechBubble(stageEnterSpeech[idx++].key, false, 2.5f, false, null);
        yield return new WaitForSeconds(2f);

        RpcLookChallenger(challenger.transform.position);
        yield return new WaitForSeconds(2f);
        RpcCreateEmoji();
        yield return new WaitForSeconds(2.5f);

        CreateSpeechBubble(stageEnterSpeech[idx++].key, false, 2.5f, false, null);
        yield return new WaitForSeconds(3f);

        CreateSpeechBubble(stageEnterSpeech[idx++].key, false, 2.5f, false, null);
        yield return new WaitForSeconds(1f);
        CreateSpeechBubble(stageEnterSpeech[idx].key, false, 2.5f, false, null);
        yield return new WaitForSeconds(1f);
    }

    [ClientRpc]
    public void RpcCreateEmoji()
    {
        SpriteFx.Pool.Spawn(emojiPrefab, transform.position);
    }

    [ClientRpc]
    public void RpcLookChallenger(Vector2 challengerPos)
    {
        Avatar.Aim(challengerPos);
    }

    #region Exit Golem
    /// <summary>
    /// Subscribed to the golem's OnDie in InGolemSlot. Unsubscribing here means each golem death
    /// ejects the boss exactly once per entry.
    /// </summary>
    private void ExitFromGolem(DamageInstance _)
    {
        if (!isServer) return;

        Avatar.StopInvulnerable();
        RpcExitFromGolem();
        golem.CreateSlotOutFx();
        // Drops the boss 1.5 units below the slot so it lands outside the golem.
        armadillo.ReqSetPosition(golemAi.transform.position + (Vector3)golemSlotPos + Vector3.down * 1.5f, true);
        // Raises the target counter that RpcGoToGolem lowers on each entry.
        Avatar.canBeTarget += 1;
        golemAi.Avatar.OnDie -= ExitFromGolem;

        Debug.Log("아르마딜로 탈 출");

        CreateSpeechBubble(tempScreamSpeech.key, false, 2.5f, false, null);

        // Starts the revive countdown checked in OnAIUpdate_FoundEnemy.
        exitFromGolem = true;
        golem.SetMoveHandDefaultPos();
    }

    [ClientRpc]
    public void RpcExitFromGolem()
    {
        // Short impact shake pushing up by 3 * 0.0625 = 0.1875 units.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 3 * 0.0625f, 0.2f, 1f);
        armadillo.OutFromGolem();
        // Shows the boss object again after RpcGoToGolem's transform callback hid it.
        gameObject.SetActive(true);
    }
    #endregion

    public override void SetHpBar(UI_BossHPBar hpBar)
    {
        base.SetHpBar(hpBar);

        if (curHpBar)
        {
            if (curHpBar is UI_LibraryBossHPBar b)
                b.SetGolem(golem);
        }
    }

    /// <summary>
    /// On losing a life the boss goes straight back in, announcing itself through the golem, at
    /// full HP.
    /// </summary>
    protected override void OnLifeDecreased(int currentLife)
    {
        if (!isServer) return;

        RpcPlayDieSound();

        golem.curLife = CurrentLife;

        Avatar.StopLifeInvincible();

        // Clearing exitFromGolem stops the revive branch from issuing a second GoToGolem.
        exitFromGolem = false;
        Avatar.StartInvulnerable();
        GoToGolem(true);

        Avatar.HealPercent(100f, true);

        // Restarts the revive countdown so the next ejection waits the full duration.
        golemReviveTimer.Ratio = 0f;
    }

    [ClientRpc]
    public void RpcPlayDieSound()
    {
        if (armadillo.dieSoundEvent)
        {
            armadillo.dieSoundEvent.Play();
        }
    }

    private void GoToGolem(bool sayGolem = false)
    {
        RpcGoToGolem(sayGolem, golemAi.transform.position + (Vector3)golemSlotPos);
    }

    [ClientRpc]
    public void RpcGoToGolem(bool sayGolem, Vector3 golemSlotPos)
    {
        // Only the copy running where isServer is true changes the target counter, so one call
        // lowers it once.
        if (isServer)
            Avatar.canBeTarget -= 1;

        armadillo.Transforming();
        // Runs when the armadillo raises OnTransform. It spawns the core at the mirrored offset
        // and hides the boss until it exits.
        armadillo.OnTransform += () =>
        {
            ArmadilloGolemCore golemCore = Instantiate(golemCorePrefab, transform.position + new Vector3(golemCoreCreatePos.x * Avatar.TopdownRigidbody.Direction, golemCoreCreatePos.y), Quaternion.identity, transform.parent);
            // Only the server hands this component to the core; InGolemSlot also returns early off
            // the server.
            golemCore.SetSlot(golemSlotPos, sayGolem, isServer ? this : null);
            curGolemCore = golemCore.gameObject;

            gameObject.SetActive(false);
        };
    }

    public void InGolemSlot(bool sayGolem)
    {
        if (!isServer)
            return;

        if (sayGolem)
            golemAi.SayErrorMessage();

        // Hooks ejection to the golem's death for this ride and revives the golem to full MaxHp.
        golemAi.Avatar.OnDie += ExitFromGolem;
        golemAi.Avatar.Revive(golemAi.Avatar.MaxHp);
        RpcUpdateHpBar();
    }

    [ClientRpc]
    public void RpcUpdateHpBar()
    {
        if (curHpBar)
        {
            if(curHpBar is UI_LibraryBossHPBar b)
                b.InSlot();
        }
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // Runs on Environment, not on this object. This object is deactivated during the sequence,
        // and Unity stops coroutines on inactive objects.
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDyingCoroutine());
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);

        // When the boss hits its deadly state, the golem's hands reset and its totems are removed,
        // and the armadillo's stun and its effect are ended.
        golem.SetMoveHandDefaultPos();
        golem.AllDestoryToten();
        armadillo.RemoveStunFx();
        armadillo.ForcedStopStun();
    }

    [ClientRpc]
    public void RpcDramaticDyingCameraSetUp(int idx)
    {
        switch(idx)
        {
            case 0:
                GameCamera.Instance.targetTracker.ResetTempTarget();
                // Index 0 focuses the golem with a 24 * 0.0625 = 1.5 unit lift; index 1 focuses
                // the armadillo 1.0 unit up. Any other index does nothing.
                GameCamera.Instance.targetTracker.SetTempTarget(golem.transform, Vector2.up * 24 * 0.0625f, 999f);
                break;
            case 1:
                GameCamera.Instance.targetTracker.ResetTempTarget();
                GameCamera.Instance.targetTracker.SetTempTarget(armadillo.transform, Vector2.up * 16 * 0.0625f, 999f);
                break;
        }
    }

    [ClientRpc]
    public void RpcDramaticDyingCameraShaking()
    {
        // Continuous 5.5-second shake. It is stored so a skip can stop it.
        shakeCameras.Add(GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Vector2.one * 0.04375f, 5.5f, 1f));
    }

    [ClientRpc]
    public void RpcArmadilloObjectTurnOff()
    {
        armadillo.gameObject.SetActive(false);
    }

    private IEnumerator DramaticDyingCoroutine()
    {
        yield return new WaitForSeconds(2f);

        // Each speech waits 0.33 s for the bubble to start, then until it finishes, then 0.33 s
        // more before the next.
        for (int i = 0; i < deadlySpeech.Length; i++)
        {
            CreateSpeechBubble(deadlySpeech[i].key, false, 2.5f, false, null);
            yield return new WaitForSeconds(0.33f);

            while (IsSpeaking())
                yield return null;
            yield return new WaitForSeconds(0.33f);
        }

        GoToGolem_DramaticDie();
        yield return new WaitForSeconds(0.5f);

        RpcDramaticDyingCameraSetUp(0);

        // Set by InGolemSlot_DramaticDie once the core reaches the slot.
        while (attachGolemCore_DramaticDie == false)
            yield return null;

        RpcScreenEffect(new Color(1f, 0f, 0f, 0.4f), 0.4f);
        yield return new WaitForSeconds(1f);

        // Waits for the golem to report its error state before it speaks.
        while (golem.isError_DramaticDying == false)
            yield return null;
        golemAi.SayErrorMessage_DramaticDying();
        yield return new WaitForSeconds(0.33f);
        RpcDramaticDyingCameraShaking();

        while (golemAi.IsSpeaking())
            yield return null;


        // Places the boss at the slot itself, before the hit effects and the ejection offset.
        armadillo.ReqSetPosition(golemAi.transform.position + (Vector3)golemSlotPos, true);

        CreateSpeechBubble(exitFromGolemSpeech.key, false, 2.5f, false, null);
        yield return new WaitForSeconds(2f);

        golem.CreateSlotHitFx();
        yield return new WaitForSeconds(1f);
        golem.CreateSlotHitFx();
        yield return new WaitForSeconds(1f);

        armadillo.ReqSetPosition(golemAi.transform.position + (Vector3)golemSlotPos + Vector3.down * 1.5f, true);

        // ExitFromGolem_DramaticDie does not unhook OnDie or change invulnerability, unlike
        // ExitFromGolem.
        ExitFromGolem_DramaticDie();
        golem.SetDestroy_DramaticDying();
        yield return new WaitForSeconds(1f);

        RpcDramaticDyingCameraSetUp(1);
        // Halves the armadillo's vertical size for the dying pose.
        armadillo.TopdownActor.size.y *= 0.5f;
        yield return new WaitForSeconds(1.5f);
        armadillo.CreateDyingFx();
        yield return new WaitForSeconds(1.5f);

        for (int i = 0; i < dramaticDieSpeech.Length; i++)
        {
            CreateSpeechBubble(dramaticDieSpeech[i].key, false, 2.5f, false, null);
            yield return new WaitForSeconds(0.33f);

            while (IsSpeaking())
                yield return null;
            yield return new WaitForSeconds(0.33f);
        }

        // Full white flash for 0.8 s; the armadillo is hidden 0.1 s into it.
        RpcScreenEffect(new Color(1f, 1f, 1f, 1f), 0.8f);
        yield return new WaitForSeconds(0.1f);

        RpcArmadilloObjectTurnOff();

        yield return new WaitForSeconds(2f);

        DramaticDieCompleted();
    }

    [ClientRpc]
    public void RpcScreenEffect(Color color, float time)
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(color, time);
    }

    /// <summary>
    /// Jumps to the end state: the coroutine and tracked shakes stop, the death core goes, the
    /// golem is forced destroyed and errored, and bubbles are cleared.
    /// </summary>
    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        Environment.StopCoroutine(dramaticDieCoroutine);
        dramaticDieCoroutine = null;

        foreach (var shakeCam in shakeCameras)
        {
            if (shakeCam != null)
                shakeCam.Deactivate();
        }
        shakeCameras.Clear();

        RpcDestroyGolemCore_DramaticDying();

        golem.SetDestroy_DramaticDying();
        golem.SetError_DramaticDying();
        golemAi.DestroyCurrentSpeechBubble();
        DestroyCurrentSpeechBubble();

        RpcArmadilloObjectTurnOff();

        DramaticDieCompleted();
    }

    [ClientRpc]
    public void RpcDestroyGolemCore_DramaticDying()
    {
        if (golemCore_DramaticDying)
            Destroy(golemCore_DramaticDying);
    }

    #region Exit Golem_DramaticDie
    private void GoToGolem_DramaticDie()
    {
        // Sends the slot position as a value, computed on the server from the golem AI's position.
        RpcGoToGolem_DramaticDie(golemAi.transform.position + (Vector3)golemSlotPos);
    }

    [ClientRpc]
    public void RpcGoToGolem_DramaticDie(Vector3 golemSlotPos)
    {
        armadillo.Transforming();
        armadillo.OnTransform += () =>
        {
            ArmadilloGolemCore golemCore = Instantiate(golemCorePrefab, transform.position + new Vector3(golemCoreCreatePos.x * Avatar.TopdownRigidbody.Direction, golemCoreCreatePos.y), Quaternion.identity, transform.parent);
            golemCore.SetSlot(golemSlotPos, false, isServer ? this : null);
            // Marks this core as the death-sequence one, and keeps its reference separate for the
            // skip path.
            golemCore.isDramaticDieCore = true;
            golemCore_DramaticDying = golemCore.gameObject;

            gameObject.SetActive(false);
        };
    }

    public void InGolemSlot_DramaticDie()
    {
        if (!isServer)
            return;

        // Releases the coroutine's wait at the attach step.
        attachGolemCore_DramaticDie = true;
        golem.SetError_DramaticDying();
    }

    private void ExitFromGolem_DramaticDie()
    {
        // The RPC and slot effect run wherever this is called; only the server sets exitFromGolem.
        RpcExitFromGolem_DramaticDie();
        golem.CreateSlotOutFx();

        if (!isServer)
            return;

        Debug.Log("아르마딜로 탈 출");
        exitFromGolem = true;
    }

    [ClientRpc]
    public void RpcExitFromGolem_DramaticDie()
    {
        // Stronger ejection shake of 4 * 0.0625 = 0.25 units with a 0.3 s white flash.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 4 * 0.0625f, 0.4f, 1f);
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.4f), 0.3f);
        armadillo.OutFromGolem(true);
        gameObject.SetActive(true);
    }
    #endregion
}
