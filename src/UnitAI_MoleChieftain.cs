/*
 * Runs the mole chieftain boss's combat AI each frame and issues attacks through the
 * Unit_MoleChieftain component fetched in Awake. Losing a life sets flags that make
 * OnAIUpdate_FoundEnemy jump the boss onto the drum stage and raise aiPhase, then jump back out
 * toward the target; aiPhase then scales up the drill and dynamite volleys. ActivateDramaticDie
 * has to run first, because it stores the drum stage and the zone bounds that those jumps and
 * volleys read. The final death plays a speech-and-dance coroutine, then a client RPC hides the
 * body, has the server create a hole and deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;

public class UnitAI_MoleChieftain : UnitAI_BossBasic
{
	/// <summary>
	/// None means no attack is pending and no approach is under way.
	/// </summary>
	public enum ENormalPattern
	{
		None,
		BasicAttack,
		BasicAttack_Double,
		DashAttack,
		WindmillAttack,
		ThrowDynamite,
		HandStomp
	}

	[Header("Stage Speech (Temp)")]
	public LocalizedString tempStageEnter1Speech = new LocalizedString("");

	public LocalizedString tempStageEnter2Speech = new LocalizedString("");

	public LocalizedString tempStageScreamSpeech = new LocalizedString("");

	public LocalizedString tempStageDeadly1Speech = new LocalizedString("");

	public LocalizedString tempStageDeadly2Speech = new LocalizedString("");

	[Header("Stage Speech (Has Another Chief)")]
	public List<LocalizedString> tempStageEnterSpeech_HasAnotherChief = new List<LocalizedString>();

	public LocalizedString tempStageEnterSpeech_HasAnotherChief_Multiple = new LocalizedString("");

	[Header("Normal Pattern")]
	public float tryAttackRange = 2f;

	/// <summary>
	/// Advanced by frame time times the attack-speed factor in OnAIUpdate_FoundEnemy; each time it
	/// is due, a new pattern is rolled.
	/// </summary>
	public Timer tryAttackTimer = new Timer(2f);

	/// <summary>
	/// Interval between stone hits on the drum stage once stonePatternActivated is set.
	/// </summary>
	public Timer stonePatternTimer = new Timer(4f);

	[Header("Super Jump Dynamite")]
	public Timer superJumpDynamiteTimer = new Timer(6f);

	[Header("Drill Attack")]
	public Timer drillTimer = new Timer(4f);

	/// <summary>
	/// Delay after the boss stops attacking before the escape jump off the drum stage.
	/// </summary>
	private Timer escapeWaitingTimer = new Timer(1.2f);

	public ENormalPattern currentNormalPattern;

	/// <summary>
	/// Seconds spent approaching for a basic attack; past 2 s (single) or 1 s (double), the pattern
	/// is dropped.
	/// </summary>
	private float normalPatternFailTimer;

	[Header("Hard Pattern : Stone")]
	public bool stonePatternActivated;

	private bool isDrillZoneInitialized;

	private Vector2 drillZoneBottomLeft;

	private Vector2 drillZoneTopRight;

	[Header("Drum Stage")]
	private MoleDrumStage drumStage;

	private Vector2 drumStageBottomLeft;

	private Vector2 drumStageTopRight;

	private bool needToEscapeFromDrumStage;

	/// <summary>
	/// Counts drum-stage visits; the values 0, 1 and 2 or more select the drill count, spawn delay,
	/// variance and dynamite count.
	/// </summary>
	private int aiPhase;

	private Unit_MoleChieftain moleCheiftain;

	private EApproachMovementType currentMovementType;

	/// <summary>
	/// True from a life loss until the escape jump; while it is set, the normal attacks, the
	/// volleys and the stone hits are all skipped.
	/// </summary>
	private bool isLifeDecreased;

	/// <summary>
	/// Set on a life loss and cleared once the boss is grounded and idle.
	/// </summary>
	private bool goToDrumStage;

	public override int Life => 1;

	/// <summary>
	/// Started on Environment, so SkipDramaticDie has to stop it there too.
	/// </summary>
	private Coroutine dramaticDieCoroutine { get; set; }

	protected override void Awake()
	{
		base.Awake();
		moleCheiftain = GetComponent<Unit_MoleChieftain>();
	}

	/// <summary>
	/// While an escape jump is pending, the base peaceful behaviour is skipped and the boss stays
	/// put until it jumps.
	/// </summary>
	protected override void OnAIUpdate_PeacefulState()
	{
		if (!needToEscapeFromDrumStage)
		{
			base.OnAIUpdate_PeacefulState();
		}
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		// goToDrumStage is cleared as soon as the boss is grounded and idle, even when drumStage
		// is null, so with no stage that life loss causes no jump.
		if (goToDrumStage)
		{
			if (!moleCheiftain.IsAttackingServerside && moleCheiftain.TopdownRigidbody.IsGrounded)
			{
				Debug.Log("Go To Drum Stage");
				goToDrumStage = false;
				if (CurrentLife == 1)
				{
					if ((bool)drumStage)
					{
						// Passes the phase being entered; for example, the first loss passes 1 and
						// leaves aiPhase at 1.
						moleCheiftain.SuperJump_DrumPattern(aiPhase + 1, drumStage, drumStageBottomLeft, drumStageTopRight);
						aiPhase++;
						needToEscapeFromDrumStage = true;
					}
				}
				else if (CurrentLife == 0 && (bool)drumStage)
				{
					moleCheiftain.SuperJump_DrumPattern(aiPhase + 1, drumStage, drumStageBottomLeft, drumStageTopRight);
					aiPhase++;
					needToEscapeFromDrumStage = true;
				}
			}
		}
		else
		{
			// With a bonus of 50 the factor is 1.5, so the 2 s timer is due after about 1.33 s;
			// the hard pattern replaces the factor with a fixed 1.33 whatever the bonus.
			float num = 1f + moleCheiftain.GetBonusAttackSpeed() / 100f;
			if (hardPatternActivated)
			{
				num = 1.33f;
			}
			tryAttackTimer.AddTimer(Time.deltaTime * num);
			if (!moleCheiftain.IsAttackingServerside && needToEscapeFromDrumStage)
			{
				// After 1.2 s idle, this restores full health and undoes the invincibility and the
				// canBeTarget decrement from OnLifeDecreased.
				if (escapeWaitingTimer.Update(Time.deltaTime))
				{
					Avatar.Heal(9999f);
					if (isLifeDecreased)
					{
						Avatar.StopLifeInvincible();
						Avatar.NetworkcanBeTarget += 1;
						isLifeDecreased = false;
					}
					// The landing point is the target clamped into the drum-stage bounds, inset
					// 0.75 on x; with a stage from x 0 to 10 and the target at x 12, the boss
					// lands at x 9.25.
					Vector3 position = CurrentTarget.transform.position;
					position.x = Mathf.Clamp(position.x, drumStageBottomLeft.x + 0.75f, drumStageTopRight.x - 0.75f);
					position.y = Mathf.Clamp(position.y, drumStageBottomLeft.y, drumStageTopRight.y);
					moleCheiftain.SuperJump_Move(position);
					// In the hard pattern, stone hits start only after the first escape jump.
					if (hardPatternActivated)
					{
						stonePatternActivated = true;
					}
					needToEscapeFromDrumStage = false;
				}
			}
			else if (!isLifeDecreased)
			{
				// These volleys need the zone set by ActivateDramaticDie and tick only while the
				// boss is idle; both can start in the same frame.
				if (isDrillZoneInitialized && !moleCheiftain.IsAttackingServerside)
				{
					if (drillTimer.Update(Time.deltaTime))
					{
						// Phase 0 gives 3 drills, a delay of 2.8 (2.1 hard) and variance 0.27;
						// phase 1 gives 4, 2.1 (1.4 hard) and 0.14; phase 2 or more gives 5, 1.4
						// and 0.14.
						int drillCount = 3;
						if (aiPhase == 1)
						{
							drillCount = 4;
						}
						else if (aiPhase > 1)
						{
							drillCount = 5;
						}
						float spawnDelay = (hardPatternActivated ? 2.1f : 2.8f);
						if (aiPhase == 1)
						{
							spawnDelay = (hardPatternActivated ? 1.4f : 2.1f);
						}
						else if (aiPhase > 1)
						{
							spawnDelay = 1.4f;
						}
						float moveVariance = 0.27f;
						if (aiPhase > 0)
						{
							moveVariance = 0.14f;
						}
						// The direction is +1 or -1 with even odds.
						moleCheiftain.SuperJump_Drill(CurrentTarget, drillZoneBottomLeft, drillZoneTopRight, drillCount, ((UnityEngine.Random.Range(0f, 1f) >= 0.5f) ? 1 : (-1)), spawnDelay, moveVariance);
					}
					if (superJumpDynamiteTimer.Update(Time.deltaTime))
					{
						// The first value is 0.24 at phase 0 and 0.15 after; the count of 3 rises
						// to 6 from phase 2.
						float num2 = 0.24f;
						if (aiPhase > 0)
						{
							num2 = 0.15f;
						}
						int dynamiteCount = 3;
						if (aiPhase > 1)
						{
							dynamiteCount = 6;
						}
						moleCheiftain.SuperJump_Dynamite(drillZoneBottomLeft, drillZoneTopRight, num2, dynamiteCount);
					}
				}
				if (!moleCheiftain.IsAttackingServerside)
				{
					Vector2 vector = (Vector2)CurrentTarget.transform.position - (Vector2)base.transform.position;
					float magnitude = vector.magnitude;
					// The timer was already advanced above with the speed-scaled step, so this
					// zero-step call only checks it. A roll overwrites any pattern still pending.
					if (tryAttackTimer.Update(0f))
					{
						// Close-range odds are 40% double, 30% stomp and 30% windmill in the hard
						// pattern, and 40% basic, 26.6% double and 33.4% windmill otherwise.
						if (magnitude < 3f)
						{
							if (hardPatternActivated)
							{
								float num3 = UnityEngine.Random.Range(0f, 1f);
								if (num3 < 0.4f)
								{
									currentNormalPattern = ENormalPattern.BasicAttack_Double;
								}
								else if (num3 < 0.7f)
								{
									currentNormalPattern = ENormalPattern.HandStomp;
								}
								else
								{
									currentNormalPattern = ENormalPattern.WindmillAttack;
								}
							}
							else
							{
								float num4 = UnityEngine.Random.Range(0f, 1f);
								if (num4 < 0.4f)
								{
									currentNormalPattern = ENormalPattern.BasicAttack;
								}
								else if (num4 < 0.666f)
								{
									currentNormalPattern = ENormalPattern.BasicAttack_Double;
								}
								else
								{
									currentNormalPattern = ENormalPattern.WindmillAttack;
								}
							}
						}
						else
						{
							// Far-range odds are 20% dynamite, 22% stomp, 33% dash, 15% double and
							// 10% basic in the hard pattern, and 30% dynamite, 36% dash, 19%
							// double and 15% basic otherwise.
							float num5 = UnityEngine.Random.Range(0f, 1f);
							if (hardPatternActivated)
							{
								if (num5 < 0.2f)
								{
									currentNormalPattern = ENormalPattern.ThrowDynamite;
								}
								else if (num5 < 0.42f)
								{
									currentNormalPattern = ENormalPattern.HandStomp;
								}
								else if (num5 < 0.75f)
								{
									currentNormalPattern = ENormalPattern.DashAttack;
								}
								else if (num5 < 0.9f)
								{
									currentNormalPattern = ENormalPattern.BasicAttack_Double;
								}
								else
								{
									currentNormalPattern = ENormalPattern.BasicAttack;
								}
							}
							else if (num5 < 0.3f)
							{
								currentNormalPattern = ENormalPattern.ThrowDynamite;
							}
							else if (num5 < 0.66f)
							{
								currentNormalPattern = ENormalPattern.DashAttack;
							}
							else if (num5 < 17f / 20f)
							{
								currentNormalPattern = ENormalPattern.BasicAttack_Double;
							}
							else
							{
								currentNormalPattern = ENormalPattern.BasicAttack;
							}
							// Each far roll brings the drill and dynamite volleys 0.3 s closer.
							superJumpDynamiteTimer.AddTimer(0.3f);
							drillTimer.AddTimer(0.3f);
						}
					}
					// Basic attacks approach until within 3.5 units (double: 6), giving up after 2
					// s (double: 1 s); the other patterns fire at once from any range and leave
					// the movement type unchanged.
					if (currentNormalPattern == ENormalPattern.BasicAttack)
					{
						currentMovementType = EApproachMovementType.Closer;
						if (magnitude < 3.5f)
						{
							moleCheiftain.BasicAttack();
							normalPatternFailTimer = 0f;
							currentNormalPattern = ENormalPattern.None;
							currentMovementType = EApproachMovementType.None;
						}
						normalPatternFailTimer += Time.deltaTime;
						if (normalPatternFailTimer > 2f)
						{
							normalPatternFailTimer = 0f;
							currentNormalPattern = ENormalPattern.None;
							currentMovementType = EApproachMovementType.None;
						}
					}
					else if (currentNormalPattern == ENormalPattern.BasicAttack_Double)
					{
						currentMovementType = EApproachMovementType.Closer;
						if (magnitude < 6f)
						{
							moleCheiftain.BasicAttack_Double();
							normalPatternFailTimer = 0f;
							currentNormalPattern = ENormalPattern.None;
							currentMovementType = EApproachMovementType.None;
						}
						normalPatternFailTimer += Time.deltaTime;
						if (normalPatternFailTimer > 1f)
						{
							normalPatternFailTimer = 0f;
							currentNormalPattern = ENormalPattern.None;
							currentMovementType = EApproachMovementType.None;
						}
					}
					else if (currentNormalPattern == ENormalPattern.WindmillAttack)
					{
						moleCheiftain.Windmill();
						normalPatternFailTimer = 0f;
						currentNormalPattern = ENormalPattern.None;
					}
					else if (currentNormalPattern == ENormalPattern.HandStomp)
					{
						moleCheiftain.HandStomp(CurrentTarget);
						normalPatternFailTimer = 0f;
						currentNormalPattern = ENormalPattern.None;
					}
					else if (currentNormalPattern == ENormalPattern.DashAttack)
					{
						moleCheiftain.DashAttack(1);
						normalPatternFailTimer = 0f;
						currentNormalPattern = ENormalPattern.None;
					}
					else if (currentNormalPattern == ENormalPattern.ThrowDynamite)
					{
						moleCheiftain.ThrowDynamite();
						normalPatternFailTimer = 0f;
						currentNormalPattern = ENormalPattern.None;
					}
					// None stops the avatar. Closer follows path nodes, moving on to the next one
					// within 0.5 units, or heads straight at the target when there is no path.
					// Farther is never set in this class.
					switch (currentMovementType)
					{
					case EApproachMovementType.None:
						Avatar.Stop();
						break;
					case EApproachMovementType.Closer:
						if (IsPathAvailable)
						{
							Vector2 vector2 = (Vector2)(CurrentPathNode - base.transform.position);
							if (vector2.magnitude < 0.5f)
							{
								MoveNextPathNode();
							}
							else
							{
								Avatar.Move(vector2);
							}
						}
						else
						{
							Avatar.Move(vector);
						}
						break;
					case EApproachMovementType.Farther:
						Avatar.Move(-vector);
						break;
					}
				}
				// Runs even while the boss is attacking, but not between a life loss and the
				// escape jump; each hit deals 60% of standard damage at the target's position.
				if (stonePatternActivated && stonePatternTimer.Update(Time.deltaTime) && (bool)moleCheiftain && (bool)moleCheiftain.NetworkdrumStage && (bool)CurrentTarget)
				{
					moleCheiftain.NetworkdrumStage.Hit(moleCheiftain.RequestStandardDamage() * 0.6f, moleCheiftain, CurrentTarget.transform.position, CurrentTarget.transform.position);
				}
			}
		}
	}

	public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
	{
		// A bossType of 0 or less plays the two solo lines; otherwise it plays every list line
		// and, above 1, one extra line. Each line shows for at least 0.33 s and then waits until
		// the speech ends.
		moleCheiftain.ForceAimToPosition((Vector2)challenger.transform.position);
		yield return new WaitForSeconds(2f);
		if (bossType <= 0)
		{
			CreateSpeechBubble(tempStageEnter1Speech.key);
			yield return new WaitForSeconds(0.33f);
			while (IsSpeaking())
			{
				yield return null;
			}
			CreateSpeechBubble(tempStageEnter2Speech.key);
			yield return new WaitForSeconds(0.33f);
			while (IsSpeaking())
			{
				yield return null;
			}
		}
		else
		{
			foreach (LocalizedString item in tempStageEnterSpeech_HasAnotherChief)
			{
				CreateSpeechBubble(item.key);
				yield return new WaitForSeconds(0.33f);
				while (IsSpeaking())
				{
					yield return null;
				}
			}
			if (bossType > 1)
			{
				CreateSpeechBubble(tempStageEnterSpeech_HasAnotherChief_Multiple.key);
				yield return new WaitForSeconds(0.33f);
				while (IsSpeaking())
				{
					yield return null;
				}
			}
		}
		yield return new WaitForSeconds(0.2f);
	}

	public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
	{
		base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);
		// Makes the first combat update lead to an escape jump 1.2 s later, landing inside the
		// drum stage near the target.
		needToEscapeFromDrumStage = true;
		drumStage = environment.GetComponent<MoleDrumStage>();
		// The drum bounds are the boss zone shrunk by 1 unit at the top and bottom; the drill zone
		// uses the full boss zone.
		InitializeDrumStage(drumStage, environment.BossZoneBottomLeft + new Vector3(0f, 1f), environment.BossZoneTopRight + new Vector3(0f, -1f));
		InitizlizeDrillZone(environment.BossZoneBottomLeft, environment.BossZoneTopRight);
	}

	protected override void OnLifeDecreased(int currentLife)
	{
		base.OnLifeDecreased(currentLife);
		isLifeDecreased = true;
		goToDrumStage = true;
		// The escape jump restores this by adding 1.
		Avatar.NetworkcanBeTarget--;
	}

	protected override void BeginDramaticDie()
	{
		base.BeginDramaticDie();
		moleCheiftain.ReadyDramaticDie();
		moleCheiftain.SuperJump_DramaticDie(drumStage);
		// Runs on Environment because the RPC deactivates this object 0.25 s after DieTruly, and a
		// coroutine stops when its own object is deactivated.
		dramaticDieCoroutine = Environment.StartCoroutine(DramaticDyingCoroutine());
	}

	/// <summary>
	/// Gives the end result at once: moves the boss to the hole, dies, completes the dramatic die
	/// and shows the surrender.
	/// </summary>
	public override void SkipDramaticDie()
	{
		base.SkipDramaticDie();
		Vector3 position = drumStage.hole.transform.position;
		moleCheiftain.ReqSetPosition(position);
		DieTruly();
		DramaticDieCompleted();
		drumStage.SurrenderAppear();
		DestroyCurrentSpeechBubble();
		Environment.StopCoroutine(dramaticDieCoroutine);
		dramaticDieCoroutine = null;
	}

	/// <summary>
	/// Timeline: 3 s, then two speech lines, then the dance, which calls DieTruly back. Completion
	/// comes 7 s after the dance starts and the surrender 1 s after that.
	/// </summary>
	private IEnumerator DramaticDyingCoroutine()
	{
		yield return new WaitForSeconds(3f);
		CreateSpeechBubble(tempStageDeadly1Speech.key);
		yield return new WaitForSeconds(0.33f);
		while (IsSpeaking())
		{
			yield return null;
		}
		CreateSpeechBubble(tempStageDeadly2Speech.key);
		yield return new WaitForSeconds(0.33f);
		while (IsSpeaking())
		{
			yield return null;
		}
		DestroyCurrentSpeechBubble();
		moleCheiftain.DieDance(DieTruly);
		yield return new WaitForSeconds(7f);
		DramaticDieCompleted();
		yield return new WaitForSeconds(1f);
		drumStage.SurrenderAppear();
	}

	protected override void OnDeadlyState(DamageInstance damage)
	{
		base.OnDeadlyState(damage);
		CreateSpeechBubble(tempStageScreamSpeech.key);
	}

	public override void DieTruly()
	{
		base.DieTruly();
		// Lets clients hide the body and lets the server create the hole.
		RpcMoleTrulyDie();
	}

	[ClientRpc]
	public void RpcMoleTrulyDie()
	{
		// The call has no arguments, so the pooled writer goes out empty.
		NetworkWriterPooled writer = NetworkWriterPool.Get();
		SendRPCInternal("System.Void UnitAI_MoleChieftain::RpcMoleTrulyDie()", -1528945002, writer, 0, true);
		NetworkWriterPool.Return(writer);
	}

	public void InactivateObj()
	{
		base.gameObject.SetActive(false);
	}

	public void InitizlizeDrillZone(Vector2 bottomLeft, Vector2 topRight)
	{
		isDrillZoneInitialized = true;
		drillZoneBottomLeft = bottomLeft;
		drillZoneTopRight = topRight;
	}

	public void InitializeDrumStage(MoleDrumStage stage, Vector2 bottomLeft, Vector2 topRight)
	{
		drumStage = stage;
		drumStageBottomLeft = bottomLeft;
		drumStageTopRight = topRight;
	}

	public override bool Weaved()
	{
		return true;
	}

	/// <summary>
	/// Only the server creates the hole, sized from the boss's position and scale; Invoke finds
	/// InactivateObj by name, so renaming that method breaks the delayed deactivation.
	/// </summary>
	protected void UserCode_RpcMoleTrulyDie()
	{
		TopdownActor.bodyWrapper.gameObject.SetActive(false);
		TopdownActor.InactiveShadow();
		if (base.isServer)
		{
			drumStage.CreateHole(base.transform.position, base.transform.localScale);
		}
		Invoke("InactivateObj", 0.25f);
	}

	protected static void InvokeUserCode_RpcMoleTrulyDie(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
	{
		// Logs an error instead of running when no client is active.
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcMoleTrulyDie called on server.");
		}
		else
		{
			((UnitAI_MoleChieftain)obj).UserCode_RpcMoleTrulyDie();
		}
	}

	static UnitAI_MoleChieftain()
	{
		// The handler is registered under the same signature string that RpcMoleTrulyDie sends;
		// the two strings must match.
		RemoteProcedureCalls.RegisterRpc(typeof(UnitAI_MoleChieftain), "System.Void UnitAI_MoleChieftain::RpcMoleTrulyDie()", InvokeUserCode_RpcMoleTrulyDie);
	}
}
