/*
 * Plays client-side combat feedback for a networked unit and handles its death, revival and sales
 * from temporary storage on the server. Server code calls the ClientRpc methods so every client
 * spawns pooled sprite effects, plays sound events, shakes the camera when it observes this unit
 * and shows floating damage text. Private damage text is filtered down to the local player, their
 * attacker, or units whose leader is local. Die marks the unit dead on the server, notifies the
 * killer and listeners, then RpcDie turns the body into a corpse through DieClientside. Revive
 * reverses that server state, and RpcRevive restores the body's look on clients.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class UnitAvatar : CombatBehaviour, IRandomID
{
    // Invoke RpcDodgeInvincibleFeedback

    [ClientRpc]
    protected void RpcDodgeInvincibleFeedback(Vector3 position, float centerYPos)
    {
        // The effect prefab and the sound event are optional and checked separately, so a unit set
        // up with only one of them still plays that one.
        if (dodgeInvincibleFeedbackFxPrefab)
        {
            SpriteFx dodgeFx =
                SpriteFx.Pool.Spawn(dodgeInvincibleFeedbackFxPrefab,
                                    position);
            // centerYPos comes from the server call and sets the effect's body height, while
            // position only places it on the ground plane.
            dodgeFx.SetBodyYPos(centerYPos);
        }

        if (dodgeInvincibleFeedbackSoundEvent)
        {
            dodgeInvincibleFeedbackSoundEvent.Play();
        }
    }

    // Invoke RpcGuardFx

    [ClientRpc]
    protected void RpcGuardFx(Vector3 pos, float angle)
    {
        // An empty prefab array skips the visual effect; otherwise one prefab is picked at random
        // on each guard.
        if (randomGuardFxPrefab.Length > 0)
        {
            GameObject selectedPrefab = randomGuardFxPrefab.GetRandom();
            SpriteFx guardFx = SpriteFx.Pool.Spawn(selectedPrefab, pos);
            // angle rotates the effect around Z only, in the 2D top-down plane.
            guardFx.SetRotation(new Vector3(0f, 0f, angle));
            guardFx.SetBodyYPos(TopdownActor.CenterYPos);
        }

        if (guardSoundEvent)
        {
            guardSoundEvent.Play();
        }

        // Only the client whose camera observes this unit shakes, so other players' screens stay
        // still when someone else guards.
        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            if (GameCamera.Instance.Observer == this)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.125f, 0f), 0.1f, 1f);
            }
        }
    }

    // Invoke RpcCreateParryFx

    [ClientRpc]
    protected virtual void RpcCreateParryFx(Vector3 pos, float angle)
    {
        if (parryFxPrefab)
        {
            // The effect is placed at this unit's transform, while pos is used only for the PARRY!
            // text below.
            SpriteFx parryFx = SpriteFx.Pool.Spawn(parryFxPrefab, transform.position);
            parryFx.SetRotation(new Vector3(0f, 0f, angle));
            parryFx.SetBodyYPos(TopdownActor.CenterYPos);
        }

        if (parryFeedbackSoundEvent)
            parryFeedbackSoundEvent.Play();

        // insideUnitCircle moves the text by up to one unit in X and Y, so popups at one spot
        // don't stack exactly.
        UI_DamageParticle particle = UIManager.Pool.Spawn<UI_DamageParticle>(pos + (Vector3)UnityEngine.Random.insideUnitCircle);
        particle.SetDamage("PARRY!", new Color(0, 1, 1, 1));
    }

    // Invoke RpcPerfectGuardFx

    [ClientRpc]
    protected void RpcPerfectGuardFx(Vector3 pos, float angle)
    {
        // Same flow as RpcGuardFx, using the perfect-guard prefab array and sound with identical
        // shake values.
        if (randomPerfectGuardFxPrefab.Length > 0)
        {
            GameObject selectedPrefab = randomPerfectGuardFxPrefab.GetRandom();
            SpriteFx guardFx = SpriteFx.Pool.Spawn(selectedPrefab, pos);
            guardFx.SetRotation(new Vector3(0f, 0f, angle));
            guardFx.SetBodyYPos(TopdownActor.CenterYPos);
        }

        if (perfectGuardSoundEvent)
        {
            perfectGuardSoundEvent.Play();
        }

        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            if (GameCamera.Instance.Observer == this)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, new Vector2(0.125f, 0f), 0.1f, 1f);
            }
        }
    }

    // Invoke RpcApplyDamage

    #region UnitAvatar.Feedback
    [ClientRpc]
    protected void RpcApplyDamage(DamageData damage)
    {
        if (unitOverlaySprite)
        {
            unitOverlaySprite.SetDamaged();
        }

        // Listeners get the full DamageData on every client before any elemental effect is chosen.
        OnDamagedClientside?.Invoke(damage);

        // Elemental hit effects appear only for Slice and Projectile damage; other damage types
        // get just the overlay flash and the event.
        if (damage.damageType == EDamageType.Slice || damage.damageType == EDamageType.Projectile)
        {
            if (damage.elementalType != EDamageElementalType.Physical)
            {
                // Each element maps to a pooled effect by name with a random integer Z rotation
                // from 0 to 359; any element other than Fire, Ice or Lightning spawns nothing.
                switch (damage.elementalType)
                {
                    case EDamageElementalType.Fire:
                        {
                            SpriteFx spriteFx = SpriteFx.Pool.Spawn("ElementalAttackFx-Fire", damage.position);
                            spriteFx.SetRotation(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                        }
                        break;
                    case EDamageElementalType.Ice:
                        {
                            SpriteFx spriteFx = SpriteFx.Pool.Spawn("ElementalAttackFx-Ice", damage.position);
                            spriteFx.SetRotation(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                        }
                        break;
                    case EDamageElementalType.Lightning:
                        {
                            SpriteFx spriteFx = SpriteFx.Pool.Spawn("ElementalAttackFx-Lightning", damage.position);
                            spriteFx.SetRotation(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Shows a batch of damage popups in one call; each entry is filtered and formatted on its own,
    /// and a null or skipped entry does not stop the rest.
    /// </summary>
    [ClientRpc]
    protected virtual void RpcShowAllDamageParticles(DamageFeedback[] damageFeedbacks)
    {
        foreach (DamageFeedback feedback in damageFeedbacks)
        {
            // A private entry without a self unit can't be matched to the local player, so it is
            // dropped.
            if (feedback == null || (feedback.isPrivate && !feedback.self))
            {
                continue;
            }

            if (feedback.isPrivate)
            {
                // With the PartyMemberDamage option on (it defaults to off), private numbers are
                // shown to everyone and the checks below are skipped.
                bool partyMemberDamagedVisible = OptionsBinding.Instance.Options.GetBool("PartyMemberDamage", false);
                if (partyMemberDamagedVisible == false)
                {
                    bool showMyDamageTrackerOnly = false;
                    // The popup is kept if the local player is the damaged unit or the attacker,
                    // or is the leader of either; with no attacker, only the damaged side is
                    // checked.
                    if (feedback.attacker)
                    {
                        if (feedback.self.isLocalPlayer)
                        {
                            showMyDamageTrackerOnly = true;
                        }
                        else if (feedback.attacker.isLocalPlayer)
                        {
                            showMyDamageTrackerOnly = true;
                        }
                        else if (feedback.self.NetworkLeader && feedback.self.NetworkLeader.isLocalPlayer)
                        {
                            showMyDamageTrackerOnly = true;
                        }
                        else if (feedback.attacker.NetworkLeader && feedback.attacker.NetworkLeader.isLocalPlayer)
                        {
                            showMyDamageTrackerOnly = true;
                        }
                    }
                    else
                    {
                        if (feedback.self.isLocalPlayer)
                        {
                            showMyDamageTrackerOnly = true;
                        }
                        else if (feedback.self.NetworkLeader && feedback.self.NetworkLeader.isLocalPlayer)
                        {
                            showMyDamageTrackerOnly = true;
                        }
                    }

                    if (showMyDamageTrackerOnly == false)
                    {
                        continue;
                    }
                }
            }

            // Show UI
            string damageMessage;

            // msgType picks the text: 1 and 2 put a keyword sprite before the value, 3 to 8
            // replace it with a fixed word, and any other value shows the plain number.
            if (feedback.msgType == 1)
            {
                damageMessage = $"<sprite=\"Keyword\" name=CriticalChance>{feedback.damageValue}";
            }
            else if (feedback.msgType == 2)
            {
                damageMessage = $"<sprite=\"Keyword\" name=Execution>{feedback.damageValue}";
            }
            else if (feedback.msgType == 3)
            {
                damageMessage = "BLOCK"; // Block Normal Attack
            }
            else if (feedback.msgType == 4)
            {
                damageMessage = "EVADE";
            }
            else if (feedback.msgType == 5)
            {
                damageMessage = "GUARD";
            }
            else if (feedback.msgType == 6)
            {
                damageMessage = "GUARD BREAK";
            }
            else if (feedback.msgType == 7)
            {
                damageMessage = "ARMOR BREAK";
            }
            else if (feedback.msgType == 8)
            {
                damageMessage = "PERFECT GUARD!";
            }
            else
            {
                damageMessage = feedback.damageValue.ToString();
            }

            // Channels arrive on a 0 to 255 scale and are divided down to 0 to 1; for example r =
            // 255 and g = 128 give about (1, 0.5).
            Color color = new Color(feedback.r / 255f, feedback.g / 255f, feedback.b / 255f, feedback.a / 255f);

            UI_DamageParticle particle;
            // A nonzero fontSize switches to the player-style particle and replaces the sent color
            // with red; zero keeps the sent color on the default particle.
            if (feedback.fontSize == 0)
            {
                particle = UIManager.Pool.Spawn<UI_DamageParticle>(feedback.position + UnityEngine.Random.insideUnitCircle);
            }
            else
            {
                color = Color.red;
                particle = UIManager.Pool.Spawn<UI_DamageParticle_Player>(feedback.position + UnityEngine.Random.insideUnitCircle);
            }
            particle.SetDamage(damageMessage, color);
        }
    }

    /// <summary>
    /// Single-popup form of RpcShowAllDamageParticles with the values passed as arguments;
    /// includeOwner keeps the owning client among the receivers.
    /// </summary>
    [ClientRpc(includeOwner = true)]
    protected virtual void RpcShowDamageParticle(Vector2 position, string msg, Color color, int fontSize, bool isPrivate, UnitAvatar self, UnitAvatar attacker)
    {
        if (isPrivate)
        {
            // Unlike the batch version, a private popup that lacks self or attacker skips this
            // filter and is shown.
            if (self && attacker)
            {
                bool partyMemberDamagedVisible = OptionsBinding.Instance.Options.GetBool("PartyMemberDamage", false);
                if (partyMemberDamagedVisible == false)
                {
                    bool showMyDamageTrackerOnly = false;
                    if (self.isLocalPlayer)
                    {
                        showMyDamageTrackerOnly = true;
                    }
                    else if (attacker.isLocalPlayer)
                    {
                        showMyDamageTrackerOnly = true;
                    }
                    else if (self.NetworkLeader && self.NetworkLeader.isLocalPlayer)
                    {
                        showMyDamageTrackerOnly = true;
                    }
                    else if (attacker.NetworkLeader && attacker.NetworkLeader.isLocalPlayer)
                    {
                        showMyDamageTrackerOnly = true;
                    }

                    if (showMyDamageTrackerOnly == false)
                    {
                        return;
                    }
                }
            }
        }

        {
            // Show UI
            UI_DamageParticle particle;
            if (fontSize == 0)
            {
                particle = UIManager.Pool.Spawn<UI_DamageParticle>(position + UnityEngine.Random.insideUnitCircle);
            }
            else
            {
                color = Color.red;
                particle = UIManager.Pool.Spawn<UI_DamageParticle_Player>(position + UnityEngine.Random.insideUnitCircle);
            }
            particle.SetDamage(msg, color);
        }
    }
    #endregion



    // Invoke RpcCreateSuperArmorBreakFx

    [ClientRpc]
    protected void RpcCreateSuperArmorBreakFx(Vector3 pos, float ypos)
    {
        // The spawned effect is checked before use; ypos is the body height sent by the server.
        SpriteFx fx = SpriteFx.Pool.Spawn("SuperArmorBreakFx", pos);

        if (fx)
        {
            fx.SetBodyYPos(ypos);
        }
    }

    [ClientRpc]
    protected void RpcCreateAdditionalLifeFx()
    {
        // Spawned 0.001 below the unit's position on Y; the returned effect is not configured
        // further.
        SpriteFx fx = SpriteFx.Pool.Spawn("AdditionalLifeReviveFx", transform.position + Vector3.down * 0.001f);
    }

    // Invoke RpcDie

    #region UnitAvatar.Die

    [TargetRpc]
    protected void TargetKillUnit(NetworkConnectionToClient conn, UnitKillData damage)
    {
        // Runs only on the killer's own client, sent by Die through that killer's connection.
        OnKillUnitClientside?.Invoke(damage);
    }

    [ClientRpc]
    protected void RpcDie()
    {
        DieClientside();
    }

    /// <summary>
    /// Mid-grey, fully opaque tint put on the body renderer when useCorpseColor is set.
    /// </summary>
    static readonly Color CorpseColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    /// <summary>
    /// 서버에서 사망 처리합니다. hitLevel은 쓰러지는 피격 연출의 세기(StartHitFeedback), diedFrom은 마지막 대미지(없으면 null)입니다.
    /// 피격 경직은 죽어 있는 동안 풀리지 않고, 부활(Revive)할 때 풉니다. 죽인 유닛에게는 처치 이벤트가 갑니다.
    /// </summary>
    [Server]
    public virtual void Die(int hitLevel, DamageInstance diedFrom)
    {
        // A second Die is ignored, so the killer events, OnDie and RpcDie fire once per death
        // until Revive clears IsDead.
        if (IsDead)
            return;

        // The dead flag and zero hp are set before any listener runs, so OnHpChangedServerside and
        // later events already see a dead unit.
        NetworkIsDead = true;
        Networkhp = 0;
        OnHpChangedServerside?.Invoke(hp);

        // Stun and guard are cleared before the hit reaction starts; per the summary, that
        // reaction stays until Revive.
        StopStun();
        InactivateGuard();
        StartHitFeedback(hitLevel);

        if (autoDisableLeaderOnDie)
            SetLeader(null, true);

        // A killer exists only when diedFrom is not null and its origin is a UnitAvatar; ForceDie
        // or other origins skip the kill notifications.
        UnitAvatar killer = diedFrom != null ? diedFrom.origin as UnitAvatar : null;
        if (killer)
        {
            killer.OnKillUnit?.Invoke(this, diedFrom);
            // The client kill event goes out only when the killer has a client connection; the
            // server-side OnKillUnit fires either way.
            if (killer.connectionToClient != null)
                killer.TargetKillUnit(killer.connectionToClient, new UnitKillData { factionName = faction, fromType = diedFrom.fromType });
        }

        // Server listeners run before the RPC that turns the body into a corpse on clients.
        OnDie?.Invoke(diedFrom);
        RpcDie();
    }

    /// <summary>
    /// 체력, 무적, 추가 목숨과 상관없이 즉시 죽입니다.
    /// </summary>
    [Server]
    public void ForceDie()
    {
        // No damage source is passed, so no killer is credited, and a unit that is already dead is
        // left as it is.
        Die(5, null);
    }

    /// <summary>
    /// 모든 클라이언트에서 시체로 만듭니다. 몸은 시체 레이어로 숨고 시체 색이 되며, 사망 이펙트와 소리가 납니다.
    /// hideCorpseAfterDead면 Update가 corpseHidingTimer 뒤에 시체를 서서히 지웁니다.
    /// </summary>
    protected virtual void DieClientside()
    {
        if (TopdownRigidbody)
            TopdownRigidbody.hiddenType = TopdownRigidbody.EHiddenType.Corpse;

        if (useCorpseColor && TopdownActor && TopdownActor.bodyRenderer)
            TopdownActor.bodyRenderer.color = CorpseColor;

        if (dieFxPrefab)
            SpriteFx.Pool.Spawn(dieFxPrefab, transform.position).SetBodyYPos(TopdownActor ? TopdownActor.CenterYPos : 0);

        if (dieSoundEvent)
            dieSoundEvent.Play();

        if (HPBar)
            HPBar.Hide(resetTimer: false);

        DestroyCurrentSpeechBubble();

        if (hideCorpseAfterDead)
        {
            // Resetting alpha to 1 and the timer to 0 makes each death start the fade from the
            // beginning.
            corpseHiding = true;
            corpseHidingAlpha = 1f;
            corpseHidingTimer.SetTimer(0f);
        }

        OnDieClientside?.Invoke();
    }

    #endregion



    // Invoke RpcRevive

    [Command]
    public void CmdRevive(float hpAmount)
    {
        // Forwards the client's request to the server Revive, which does nothing unless the unit
        // is dead.
        Revive(hpAmount);
    }

    /// <summary>
    /// 죽은 유닛을 hpAmount(1 ~ MaxHp)의 체력으로 살립니다. 피격 경직이 풀리고 잠시 부활 무적이 되며, 시체 연출은 RpcRevive가 되돌립니다.
    /// </summary>
    [Server]
    public void Revive(float hpAmount)
    {
        if (!IsDead)
            return;

        NetworkIsDead = false;
        // hpAmount is clamped between 1 and MaxHp: with MaxHp 100, Revive(250) gives 100 and
        // Revive(0) gives 1.
        Networkhp = Mathf.Min(Mathf.Max(hpAmount, 1f), MaxHp);
        // Stops the corpse fade flag on the server instance.
        corpseHiding = false;

        StopHitFeedback();
        StartReviveInvulnerable();

        // hp is already restored when listeners run, and clients get RpcRevive last.
        OnHpChangedServerside?.Invoke(hp);
        OnRevive?.Invoke();
        RpcRevive();
    }

    [ClientRpc]
    protected void RpcRevive()
    {
        if (this.TopdownRigidbody)
        {
            this.TopdownRigidbody.hiddenType = TopdownRigidbody.EHiddenType.None;
        }

        if (TopdownActor && TopdownActor.bodyRenderer)
        {
            // The body goes back to plain white whether or not a corpse color was applied.
            TopdownActor.bodyRenderer.color = Color.white;
        }
    }

    // Invoke RpcStartSnare

    [ClientRpc]
    protected void RpcStartSnare()
    {
        OnSnaredClientside?.Invoke();
    }

    [Command]
    protected void CmdStartHitFeedback(int hitLevel, float staggeringScale)
    {
        // The caller sends hitLevel and staggeringScale; the third argument is fixed by this
        // command.
        StartHitFeedback(hitLevel, staggeringScale, 999);
    }

    // Invoke RpcSetAttackDash, RpcResetAttackDash

    [ClientRpc(channel = Channels.Unreliable)]
    private void RpcSetAttackDash(Vector3 velocity, EAttackDashCurveType curve, float time)
    {
        isAttackDashEnabled = true;
        // The ATTACKDASH stat lengthens the dash along its direction: stat 50 adds 0.5 to the
        // velocity's length, and a zero velocity stays zero because its normalized vector is zero.
        defaultAttackDash = velocity + (velocity.normalized * (GetCustomStatUnsafe("ATTACKDASH") / 100f));
        attackDash = defaultAttackDash;
        // The same stat also extends the dash time: stat 50 adds 50 / 100 × 0.02 = 0.01.
        attackDashTimer.time = time + GetCustomStatUnsafe("ATTACKDASH") / 100f * 0.02f;
        // The timer restarts from zero, so a new dash replaces one already in progress.
        attackDashTimer.SetTimer(0);
        attackDashCurveType = curve;
    }

    [ClientRpc(channel = Channels.Unreliable)]
    protected void RpcResetAttackDash()
    {
        // Sent on the unreliable channel like RpcSetAttackDash, so a client can miss either
        // message.
        isAttackDashEnabled = false;
        attackDash = Vector3.zero;
    }

    [Command(requiresAuthority = true)]
    public void CmdSellToShopInTempStorage(UnitAvatar shop, GridInventory safe, int instanceId)
    {
        // Only the first entry whose instanceID matches is sold; if none matches, nothing changes.
        List<ItemMetadata> metadatas = Inventory.temporaryInventory;
        for (int i = 0; i < metadatas.Count; i++)
        {
            if (metadatas[i].instanceID == instanceId)
            {
                ItemMetadata metadata = metadatas[i];
                ItemEntity item = ItemDatabase.FindItemById(metadata.entityID);

                // The price uses both the shop's and the seller's Negotiation stat, and the total
                // is price times quantity, so 30 × 4 moves 120 from shop to seller.
                int cost = ItemDatabase.GetItemSellPrice(item, shop.GetCustomStat(ECustomStat.Negotiation), this.GetCustomStat(ECustomStat.Negotiation));

                shop.SubMoney(cost * metadata.quantity);
                AddMoney(cost * metadata.quantity);
                // A fresh ItemMetadata with the same ids and quantity goes into the safe
                // inventory.
                safe.AddItem(new ItemMetadata(metadata.instanceID, metadata.entityID, metadata.quantity), 0, true);
                OnSellItemServerside?.Invoke(item, metadata.quantity);

                // The entry is removed by index right before break, so the loop never reads the
                // shifted list.
                Inventory.temporaryInventory.RemoveAt(i);
                if (DungeonManager.Instance)
                {
                    DungeonManager.Instance.UnboundOnServer(metadata.instanceID);
                }
                break;
            }
        }
    }
}
