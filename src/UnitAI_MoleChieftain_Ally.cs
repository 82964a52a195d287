/*
 * Runs a simpler allied mole chieftain AI: about once a second it rolls an attack, approaches for
 * a double basic attack or fires windmill or dash at once, and, when stonePatternActivated is set,
 * hits the drum stage near the target at intervals. This class adds no life phases, drum jumps,
 * drill or dynamite volleys, or attack-speed scaling.
 */
using UnityEngine;

public class UnitAI_MoleChieftain_Ally : UnitAI_NewBasic
{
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

	[Header("Normal Pattern")]
	public float tryAttackRange = 2f;

	/// <summary>
	/// Advanced by plain frame time, so a roll comes about once per second.
	/// </summary>
	public Timer tryAttackTimer = new Timer(1f);

	public Timer stonePatternTimer = new Timer(4f);

	public ENormalPattern currentNormalPattern;

	private float normalPatternFailTimer;

	[Header("Hard Pattern : Stone")]
	public bool stonePatternActivated;

	private Unit_MoleChieftain moleCheiftain;

	private EApproachMovementType currentMovementType;

	protected override void Awake()
	{
		base.Awake();
		moleCheiftain = GetComponent<Unit_MoleChieftain>();
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		tryAttackTimer.AddTimer(Time.deltaTime);
		if (!moleCheiftain.IsAttackingServerside)
		{
			Vector2 vector = (Vector2)CurrentTarget.transform.position - (Vector2)base.transform.position;
			float magnitude = vector.magnitude;
			// The timer was already advanced above, so this zero-step call only checks whether a
			// roll is due.
			if (tryAttackTimer.Update(0f))
			{
				// Close-range odds are 75% double and 25% windmill; far-range odds are 75% double
				// and 25% dash. BasicAttack, HandStomp and ThrowDynamite are never rolled here but
				// are still handled if set.
				float num = Random.Range(0f, 1f);
				if (magnitude < 3f)
				{
					if (num < 0.75f)
					{
						currentNormalPattern = ENormalPattern.BasicAttack_Double;
					}
					else
					{
						currentNormalPattern = ENormalPattern.WindmillAttack;
					}
				}
				else if (num < 0.75f)
				{
					currentNormalPattern = ENormalPattern.BasicAttack_Double;
				}
				else
				{
					currentNormalPattern = ENormalPattern.DashAttack;
				}
			}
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
				// Approaches until within 6 units, then fires; if the target is not reached within
				// 1 s, the attack is dropped and the movement stops.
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
			// None stops the avatar, and Closer follows path nodes or heads straight at the
			// target. Farther is never set in this class.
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
		// This check sits outside the idle check, so stone hits continue during attacks; each
		// deals 60% of standard damage at the target's position.
		if (stonePatternActivated && stonePatternTimer.Update(Time.deltaTime) && (bool)moleCheiftain && (bool)moleCheiftain.NetworkdrumStage && (bool)CurrentTarget)
		{
			moleCheiftain.NetworkdrumStage.Hit(moleCheiftain.RequestStandardDamage() * 0.6f, moleCheiftain, CurrentTarget.transform.position, CurrentTarget.transform.position);
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
