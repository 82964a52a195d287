/*
 * Runs a networked unit's per-frame logic. It fades and removes corpses, resolves pit falls, and
 * on the server ticks status timers (stun, guard break, hit recovery, invulnerability),
 * regenerates HP and MP, steers aim and orbits sub-shields. Every peer then builds one frame's
 * velocity from attack dash, attack move, input-driven run and move, and any active dash module,
 * but only the transformAuthority peer hands it to the rigidbody. Server start sets faction, full
 * HP and MP, custom stats and seeded starting loot, and client start replays the faction and
 * leader hooks. Falling and system damage reach the server directly or through commands, then go
 * to ApplyDamage.
 */
using Mirror;
using UnityEngine;

public partial class UnitAvatar : CombatBehaviour, IRandomID {
	protected override void Update() {
		base.Update();
		// Fading runs only on frames where corpseHidingTimer.Update reports true, and alpha drops
		// by deltaTime on each such frame.
		if (IsDead && corpseHiding && corpseHidingTimer.Update(Time.deltaTime)) {
			corpseHidingAlpha -= Time.deltaTime;
			if (TopdownActor.animator) {
				Color color = TopdownActor.animator.GetColor();
				color.a = corpseHidingAlpha;
				// Once alpha falls below zero only the server destroys the object; clients skip
				// SetColor and keep the last colour until the network destroy arrives.
				if (color.a < 0f) {
					if (isServer) {
						NetworkServer.Destroy(gameObject);
						return;
					}
				}
				else {
					TopdownActor.animator.SetColor(color);
				}
			}
			else if (isServer) {
				NetworkServer.Destroy(gameObject);
				return;
			}
		}
		if (transformAuthority && TopdownRigidbody && TopdownRigidbody.IsPitFalling &&
		    restoreFallingTimer.Update(Time.deltaTime)) {
			if (!IsDead) {
				// A normal monster without a PlayerAvatar leader takes damage equal to its whole
				// hp, with super armor turned off first. Other monsters and units led by a player
				// take a flat 6.
				float fallingDamage = hp;
				if (monsterType != EMonsterType.Normal ||
				    NetworkLeader != null && NetworkLeader is PlayerAvatar) {
					fallingDamage = 6f;
				}
				else {
					TurnOffSuperArmor();
				}
				if (isServer) LocalFallingDamage(fallingDamage);
				else CmdFallingDamage(fallingDamage);
			}
			// Living units, and a PlayerAvatar even when dead, are put back at the last grounded
			// position.
			if (!IsDead || this is PlayerAvatar) {
				ReqSetPosition(TopdownRigidbody.LastGroundedPosition, false);
			}
		}
		if (isServer) {
			if (stunCooldown && stunCooldownTimer.Update(Time.deltaTime)) {
				stunCooldown = false;
			}

			if (!isAvailableGuard) {
				SetEffectHUDFillAmount("GuardBreak", guardAvailabilityRestoreTimer.Ratio);
				if (guardAvailabilityRestoreTimer.Update(Time.deltaTime)) {
					isAvailableGuard = true;
					OnGuardAvailabilityChanged?.Invoke(true);
					DestroyEffectHUD("GuardBreak");
				}
			}
			if (isInStun && stunTimer.Update(Time.deltaTime)) {
				StopStun();
			}
			if (hitStuck) {
				if (!IsDead) {
					float restoreSpeed;
					// Level 1 hit stun recovers at full rate. Other levels recover at 0.8 on the
					// ground or with no rigidbody, and do not recover while airborne. Stun also
					// pauses recovery.
					if (currentHitStuckLevel == 1) {
						restoreSpeed = 1f;
					}
					else if (TopdownRigidbody == null || TopdownRigidbody.IsGrounded) {
						restoreSpeed = 0.8f;
					}
					else {
						restoreSpeed = 0f;
					}
					if (!isInStun && hitRestoreTimer.Update(Time.deltaTime * restoreSpeed)) {
						StopHitFeedback();
					}
				}
			}
			if (hp < MaxHp) {
				// HPREGEN accumulates at stat × 0.1 per second and heals one point whenever the
				// counter passes 1, so HPREGEN 20 gives about 2 HP per second, with at most one
				// point per frame.
				float hpRegen = GetCustomStatUnsafe("HPREGEN");
				hpRegenCounter += hpRegen * 0.1f * Time.deltaTime;
				if (hpRegenCounter > 1f) {
					hpRegenCounter -= 1f;
					Heal(1f, false);
				}
			}
			if (mp < MaxMp - reservedMp) {
				if (!mpJustUsed) {
					// Out of battle a bonus is added according to the mp/maxMp ratio. With MPREGEN
					// 0 and mp 20 of 100, the bonus is 240, so the counter gains 24 per second,
					// but HealMp(1) still caps it at one point per frame.
					float mpRegen = GetCustomStatUnsafe("MPREGEN");
					if (!IsInBattle) {
						float mpRatio = (float)mp / maxMp;
						if (mpRatio < 0.33333f) {
							mpRegen += 240;
						}
						else if (mpRatio < 0.75f) {
							mpRegen += 190;
						}
						else {
							mpRegen += 140;
						}
					}
					mpRegenCounter += mpRegen * 0.1f * Time.deltaTime;
					if (mpRegenCounter > 1f) {
						mpRegenCounter -= 1f;
						HealMp(1);
					}
				}
				else {
					// After MP use, regen waits on mpPeaceRegenTimer, which advances at (100 +
					// MPRESONANCE) × deltaTime; MPRESONANCE 100 makes it run twice as fast as 0.
					float deltaTime = Time.deltaTime * (100 + GetCustomStatUnsafe("MPRESONANCE"));
					if (mpPeaceRegenTimer.Update(deltaTime)) {
						mpJustUsed = false;
					}
				}
			}
			else if (mp > MaxMp - reservedMp) {
				// When reservedMp grows, mp is cut down to the unreserved maximum, which never
				// goes below zero.
				int unreservedMaxMp = MaxMp - this.reservedMp;
				if (unreservedMaxMp < 0) {
					unreservedMaxMp = 0;
				}
				Networkmp = unreservedMaxMp;
			}
			if (isHitInvincibleEnabled) {
				invincibleTimer += Time.deltaTime;
				float invincibleDuration = invincibleTime;
				// Fall invincibility is extended by the fall-restore delay so it also covers the
				// time until the unit is put back.
				if (invincibleType == EInvincibleType.Fall) {
					invincibleDuration += restoreFallingTimer.time;
				}
				if (invincibleTimer >= invincibleDuration) {
					invincibleTimer = 0f;
					isHitInvincibleEnabled = false;
				}
			}
			if (isReviveInvulnerable && reviveInvulnerableTimer.Update(Time.deltaTime)) {
				isReviveInvulnerable = false;
			}
			if (isTempInvulnerable) {
				if (tempInvulnerableTimer.Update(Time.deltaTime)) {
					isTempInvulnerable = false;
				}
			}
			if (parrySuccessBonus && parrySuccessBonusTimer.Update(Time.deltaTime)) {
				parrySuccessBonus = false;
				StopInvulnerable();
			}
			if (!hitStuck) {
				// aimedAngle turns toward the target at steeringSpeed full turns per second (0.5
				// gives 180°/s), and the looking position is that angle at the target's distance.
				// The synced value is pushed at most every 0.08 s and only when it moved more than
				// 0.01.
				if (useSteeringAim && steeringSpeed >= 0.05f) {
					float angle = BratavexUtility.GetAngle(this.AimedPosition, (Vector2)transform.position);
					Vector2 aimOffset = this.AimedPosition - (Vector2)transform.position;
					this.aimedAngle = Mathf.MoveTowardsAngle(this.aimedAngle, angle,
						360f * this.steeringSpeed * Time.deltaTime);
					this.currentLookingLocalPosition_Server =
						(Vector2)(BratavexUtility.GetVector3FromAngle(this.aimedAngle) * aimOffset.magnitude);
					this.lookingPositionSyncTimer += Time.deltaTime;
					if (this.lookingPositionSyncTimer >= 0.08f) {
						this.lookingPositionSyncTimer = 0f;
						Vector2 lookingChange = this.currentLookingLocalPosition_Server - this.currentLookingLocalPosition;
						if (lookingChange.magnitude > 0.01f) {
							NetworkcurrentLookingLocalPosition = currentLookingLocalPosition_Server;
						}
					}
				}
			}
			if (guardStagger && guardStaggerTimer.Update(Time.deltaTime)) {
				guardStagger = false;
				// blockMoveByInput is a counter, so ending the stagger releases just one block
				// level.
				NetworkblockMoveByInput = (sbyte)(blockMoveByInput - 1);
			}
			if (isGuardEnabled) {
				guardStartTimer += Time.deltaTime;
			}
			if (subShieldList.Count > 0) {
				// Sub-shields orbit at 72°/s, one turn every 5 s. They are spaced evenly by
				// 360/count around a circle whose radius is 1.5 × the actor's width.
				subShieldTurnAngle += 72f * Time.deltaTime;
				if (subShieldTurnAngle >= 360f) {
					subShieldTurnAngle -= 360f;
				}
				for (int i = 0; i < subShieldList.Count; i++) {
					var pos = transform.position + BratavexUtility.GetVector3FromAngle(360f / subShieldList.Count * i + subShieldTurnAngle) * (TopdownActor.size.x * 1.5f);
					subShieldList[i].transform.position = pos;
				}
			}
		}
		if (isClient) {
			// Clients ease toward the synced looking position, closing 7 × deltaTime of the gap
			// each frame, and snap when the squared gap exceeds 20.
			var dir = currentLookingLocalPosition - currentLookingLocalPosition_Client;
			if (dir.sqrMagnitude > 20f) {
				currentLookingLocalPosition_Client = currentLookingLocalPosition;
			}
			else {
				currentLookingLocalPosition_Client += dir * 7f * Time.deltaTime;
			}
			if (buffStackUIParentInstance) buffStackUIParentInstance.transform.position = transform.position;
		}
		Vector3 velocity = Vector2.zero;
		if (this.isAttackDashEnabled) {
			// Under Deceleration the dash lerps from defaultAttackDash to zero as the timer ratio
			// rises, and a negative moveSpeedMultiplier counts as zero.
			if (this.attackDashCurveType == EAttackDashCurveType.Deceleration) {
				this.attackDash = Vector3.Lerp(this.defaultAttackDash, Vector3.zero, attackDashTimer.Ratio);
			}
			if (this.attackDashTimer.Update(Time.deltaTime)) {
				this.isAttackDashEnabled = false;
				this.attackDash = Vector3.zero;
			}
			float dashSpeedMultiplier = ((this.moveSpeedMultiplier >= 0f) ? this.moveSpeedMultiplier : 0f);
			velocity += this.attackDash * dashSpeedMultiplier * Time.deltaTime;
		}
		if (this.isAttackMoveEnabled) {
			velocity += this.attackMoveVelocity * Time.deltaTime;
		}
		// forceMoveByInput overrides CanMove, but a positive blockMoveByInput still stops input
		// movement.
		if (this.forceMoveByInput.IsTrue() || this.CanMove) {
			if (this.blockMoveByInput <= 0) {
				velocity = this.RunUpdate(velocity);
				velocity = this.MoveUpdate(velocity);
				if (Input.magnitude > 0.5f) {
					OnMove?.Invoke(Input);
				}
				if (this.IsInputReceived && this.TopdownRigidbody != null && this.TopdownRigidbody.IsGrounded && !IsDead && this.moveFxTimer.Update(Time.deltaTime)) {
					GameObject moveFxPrefab = this.GetMoveFxPrefab();
					if (moveFxPrefab)
						SpriteFx.Pool.Spawn(moveFxPrefab, base.transform.position).SetTransparentOnMultiplayer(this.isTransparencyRenderModeTurnedOn, transparencyRenderModeOwnerIndex);
				}
			}
		}
		if (IsRunning && IsAvailableMoveByInput && this.runningFxTimer.Update(Time.deltaTime)) {
			GameObject[] runningFxPrefab = this.GetRunningFxPrefab();
			if (runningFxPrefab!=null && runningFxPrefab.Length !=0) {
				// The input angle is shifted by half a sector so each prefab is centred on its
				// direction. With 4 prefabs (90° sectors), 80° becomes 125°, which is index 1, and
				// 350° becomes 395°, index 4, which wraps to 0.
				float sectorAngle = 360f / (float)runningFxPrefab.Length;
				float inputAngle = BratavexUtility.GetAngleFromVector(Input) + sectorAngle * 0.5f;
				if (inputAngle < 0f) {
					inputAngle += 360f;
				}
				int sectorIndex = Mathf.FloorToInt(inputAngle / sectorAngle);
				if (sectorIndex >= runningFxPrefab.Length) {
					sectorIndex = 0;
				}
				SpriteFx.Pool.Spawn(runningFxPrefab[sectorIndex], base.transform.position);
			}
		}
		if (this.CurrentDashModule != null && this.CurrentDashModule.IsDashing) {
			this.CurrentDashModule.DashMoveUpdate(ref velocity);
		}
		// Only the authority peer moves the rigidbody, though PrevVelocity is recorded on every
		// peer.
		if (transformAuthority && this.TopdownRigidbody != null) {
			this.TopdownRigidbody.RequestMove(velocity);
		}
		this.PrevVelocity = velocity;
		if (lookAtAimedDir && this.TopdownRigidbody != null) {
			// The sign of the x offset from unit to looking position sets the facing.
			this.TopdownRigidbody.Direction = this.CurrentLookingPosition.x - base.transform.position.x;
		}
	}

	public override void OnStartServer() {
		base.OnStartServer();
		// defaultFaction's name is used only when no faction is set yet, and the unit is
		// registered only if it ends up with one.
		if (string.IsNullOrEmpty(this.faction) && defaultFaction) this.Networkfaction = defaultFaction.name;
		if (!string.IsNullOrEmpty(this.faction)) {
			CombatManager.Instance.RegisterCreatureToFaction(this);
		}
		Networkhp = MaxHp;
		Networkmp = MaxMp;
		if(mpRegenSpeed != 0)
			AddCustomStat(ECustomStat.MPRegen, mpRegenSpeed);
		if(negotiation != 0)
			AddCustomStat(ECustomStat.Negotiation, negotiation);
		// Seeding with RandomID makes a given ID roll the same money and items. Money has a 50%
		// chance, and each item is rolled against its generate chance and gets its own random
		// metadata id.
		System.Random random = new System.Random(RandomID);
		if (Inventory) {
			if (randomlyStartingMoney > 0 && (double)random.NextDouble() >= 0.5) {
				AddMoney(randomlyStartingMoney);
			}
			foreach (UnitAvatar.StartingItemData startingItemData in randomlyStartingItems) {
				if ((float)random.NextDouble() < startingItemData.generate) {
					Inventory.AddItem(new ItemMetadata(random.Next(), startingItemData.item.id, 1), 0, true);
				}
			}
		}
	}

	public override void OnStopServer() {
		base.OnStopServer();
		// Stopping the server clears the leader and removes the unit from its faction, mirroring
		// the registration in OnStartServer.
		this.SetLeader(null, true);
		if (!string.IsNullOrEmpty(this.faction)) {
			CombatManager.Instance.RemoveCreatureFromFaction(this);
		}
	}

	public override void OnStartAuthority() {
		base.OnStartAuthority();
		// Gaining or losing authority reruns the client start or stop logic.
		OnStartClient();
	}
	
	public override void OnStopAuthority() {
		base.OnStopAuthority();
		OnStopClient();
	}
	
	public override void OnStartClient() {
		base.OnStartClient();
		if (this.InitializedMaxSuperArmor > 0f) {
			this.CreateSuperArmorFx();
		} else {
			this.DestroySuperArmorFx();
		}
		// Hooks are called with empty old values so a joining client applies the faction and
		// leader already synced.
		HookFactionValue("", this.faction);
		HookLeaderValue(null, NetworkLeader);
	}

	[Command]
	public void CmdFallingDamage(float fallingDamage) {
		// Writes the damage to a pooled writer, sends it as a command and returns the writer to
		// the pool.
		NetworkWriterPooled writer = NetworkWriterPool.Get();
		writer.WriteFloat(fallingDamage);
		base.SendCommandInternal("System.Void UnitAvatar::CmdFallingDamage(System.Single)", 249049683, writer, 0, true);
		NetworkWriterPool.Return(writer);
	}

	[Server]
	public void LocalFallingDamage(float fallingDamage) {
		// Outside an active server this only logs a warning and returns.
		if (!NetworkServer.active) {
			Debug.LogWarning("[Server] function 'System.Void UnitAvatar::LocalFallingDamage(System.Single)' called when server was not active");
			return;
		}
		if (float.IsNaN(fallingDamage) || float.IsInfinity(fallingDamage)) {
			return;
		}
		// Reduction is a percent clamped to 0–100, so 6 damage at 25% becomes 4.5, and at 100% no
		// damage is applied.
		int reductionPercent = Mathf.Clamp(this.GetCustomStat(ECustomStat.FallingDamageReduction), 0, 100);
		fallingDamage -= fallingDamage * reductionPercent / 100f;
		if (fallingDamage > 0f) {
			DamageInstance damage = DamageInstance.GetDamage(null, null, base.transform.position, 4294967295L, fallingDamage,
				EDamageType.Fall,
				EDamageFromType.None, Vector2.zero, 0, 0f);
			
			this.ApplyDamage(damage);
		}
	}

	public void ReqApplySystemDamage(float damage) {
		// Clients send the damage as a command, while the server applies it directly.
		if (!isServer) {
			CmdApplySystemDamage(damage);
		}
		else {
			LocalApplySystemDamage(damage);
		}
	}
	
	[Command]
	public void CmdApplySystemDamage(float damage) {
		NetworkWriterPooled writer = NetworkWriterPool.Get();
		writer.WriteFloat(damage);
		SendCommandInternal("System.Void UnitAvatar::CmdApplySystemDamage(System.Single)", 1880585461, writer, 0, true);
		NetworkWriterPool.Return(writer);
	}

	[Server]
	public void LocalApplySystemDamage(float damage) {
		if (!NetworkServer.active) {
			Debug.LogWarning("[Server] function 'System.Void UnitAvatar::LocalApplySystemDamage(System.Single)' called when server was not active");
			return;
		}
		// NaN, infinite and negative values are dropped, and the resulting instance is flagged
		// isSystemDamage before ApplyDamage.
		if (float.IsNaN(damage) || float.IsInfinity(damage) || damage < 0f) {
			return;
		}
		DamageInstance damageInstance = DamageInstance.GetDamage(null, null, default (Vector3), 4294967295L, damage, EDamageType.Fall, EDamageFromType.None, default(Vector2), 100, 0.5f);
		damageInstance.isSystemDamage = true;
		ApplyDamage(damageInstance);
	}
}
