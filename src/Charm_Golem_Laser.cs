/*
 * Golem laser: while the owner attacks and after a wind-up delay, one pooled laser bullet is
 * spawned, then each update it is moved to the gun's fire point and turned to the current aim
 * angle; stopping the attack resets the delay and destroys the laser. On clients LateUpdate makes
 * the golem trail its avatar and computes the aim angle that OnUpdate reads, parking it off-screen
 * when inactive, and the server also tears down the laser once the effect is disabled.
 */
using Mirror;
using UnityEngine;

public class Charm_Golem_Laser : Charm_Golem
{
	protected override void OnUpdate()
	{
		base.OnUpdate();
		bool isFiring = this.IsAttackingOnServer && NetworkAvatar;
		if (isFiring)
		{
			// delayTimer only resets in the non-attacking branch, so any pause in attacking
			// restarts the full wind-up before a laser appears.
			this.delayTimer += Time.deltaTime;
			bool delayElapsed = this.delayTimer >= this.delayTime;
			if (delayElapsed)
			{
				Vector2 firePosition = this.gunRotator.GetFirePosition().position;
				bool noLaser = !this.currentLaser;
				if (noLaser)
				{
					Debug.Log("Spawn Laser");
					float damageAmount = NetworkAvatar.GetCustomStatUnsafe(this.relatedStat) * (this.damagePercentByLevel.SafeRandomAccess(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f);
					this.currentLaser = Bullet.Pool.Spawn(this.laserPrefab, firePosition, true, EDamageFromType.None, this.damageId, damageAmount, 25, 2f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), 0f, firePosition, firePosition + BratavexUtility.GetVector2FromAngle(this.currentRotation) * 20f, null, null, 0f, this.damageElementalType, true);
					// The move module is cached so later frames re-aim the existing laser instead
					// of spawning a new one.
					this.currentLaserMove = (this.currentLaser.MoveModule as BulletMoveModule_Laser);
				}
				else
				{
					this.currentLaser.transform.position = firePosition;
					this.currentLaserMove.SetLaserAngle(this.currentRotation, false);
				}
			}
		}
		else
		{
			this.delayTimer = 0f;
			bool hasLaser = this.currentLaser;
			if (hasLaser)
			{
				this.currentLaser.DestroySelf(false);
				this.currentLaser = null;
			}
			this.currentLaserMove = null;
		}
	}

	private void LateUpdate()
	{
		bool isClient = base.isClient;
		if (isClient)
		{
			bool isAvatarAlive = this.IsEffectEnabled && NetworkAvatar && !NetworkAvatar.IsDead;
			if (isAvatarAlive)
			{
				bool isFirst = this.first;
				if (isFirst)
				{
					// On the first visible frame after being parked, the golem snaps onto the
					// avatar instead of gliding in from off-screen.
					this.first = false;
					base.transform.position = NetworkAvatar.transform.position;
				}
				else
				{
					Vector2 currentPosition = base.transform.position;
					Vector2 avatarPosition = NetworkAvatar.transform.position;
					Vector2 toAvatar = avatarPosition - currentPosition;
					// Heads for a point one unit short of the avatar and closes twice that gap per
					// second: from 5 units away with dt 0.016 it moves 4 × 0.032 = 0.128 units.
					Vector2 step = (avatarPosition - toAvatar.normalized - currentPosition) * Time.deltaTime * 2f;
					base.transform.position = (Vector2)base.transform.position + step;
					bool hasWeaponController = this.WeaponController != null;
					if (hasWeaponController)
					{
						this.lastAimedPosition = this.WeaponController.aimedPositionClientside;
					}
					float angleFromVector = BratavexUtility.GetAngleFromVector((Vector2)this.lastAimedPosition - (Vector2)base.transform.position);
					this.currentRotation = angleFromVector;
					this.gunRotator.SetRotation(new Vector3(0f, 0f, angleFromVector));
				}
			}
			else
			{
				base.transform.position = new Vector3(-1000f, -1000f);
				this.first = true;
			}
		}
		bool shouldClearLaser = base.isServer && !this.IsEffectEnabled;
		if (shouldClearLaser)
		{
			bool hasLaser = this.currentLaser;
			if (hasLaser)
			{
				this.currentLaser.DestroySelf(false);
				this.currentLaser = null;
			}
			this.currentLaserMove = null;
		}
	}

	[Header("Damage")]
	public string damageId = "Charm_GolemGun_";

	public float[] damagePercentByLevel = new float[]
	{
		80f,
		90f,
		100f,
		115f,
		130f
	};

	public string relatedStat = "PHYSICALDAMAGE";

	public float delayTime = 0.8f;

	public EDamageElementalType damageElementalType;

	private bool first = true;

	[Header("Movement")]
	public float moveSpeed = 20f;

	private Vector3 lastAimedPosition = Vector3.zero;

	[Header("Laser")]
	public GameObject laserPrefab;

	private Bullet currentLaser;

	private BulletMoveModule_Laser currentLaserMove;

	private float delayTimer;

	public GolemGunRotator gunRotator;

	private float currentRotation;
}
