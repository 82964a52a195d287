/*
 * Golem gun turret: each update aims at the owner's client-reported aim point and, while the owner
 * attacks, fires a pooled bullet whenever an interval timer, sped up by attack speed, runs out.
 * Each shot sends an unreliable RPC that shows muzzle fx, kicks the sprite back as recoil and
 * shakes the camera for the owning client; Update_Client then eases the recoil back to zero.
 */
using Mirror;
using UnityEngine;

public class Charm_Golem_Gun : Charm_GolemPart
{
	protected override void OnUpdate()
	{
		base.OnUpdate();
		bool hasLiveAvatar = NetworkAvatar && !NetworkAvatar.IsDead;
		if (hasLiveAvatar)
		{
			// ATTACKSPEED acts as a percent bonus: 20 gives 120, so the 0.5 s interval fills 1.2
			// times faster and shots come about every 0.42 s.
			int attackSpeedPercent = NetworkAvatar.GetCustomStatUnsafe("ATTACKSPEED") + 100;
			this.defaultAttackIntervalTimer.AddTimer(Time.deltaTime * (float)attackSpeedPercent / 100f);
			Vector2 aimedPosition = this.WeaponController.aimedPositionClientside;
			Vector2 position = base.transform.position;
			Vector2 aimDirection = aimedPosition - position;
			float angleFromVector = BratavexUtility.GetAngleFromVector(aimDirection);
			this.gunRotator.SetRotation(new Vector3(0f, 0f, angleFromVector));
			bool shouldFire = this.IsAttackingOnServer && this.defaultAttackIntervalTimer.Update(0f);
			if (shouldFire)
			{
				Vector2 firePosition = this.gunRotator.GetFirePosition().position;
				// Damage is the related stat times the level's percent, clamped to the table: 50
				// physical damage at level index 3 gives 50 × 1.15 = 57.5.
				float damageAmount = NetworkAvatar.GetCustomStatUnsafe(this.relatedStat) * (this.damagePercentByLevel.SafeRandomAccess(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f);
				Bullet.Pool.Spawn(this.bulletPrefab, position, true, EDamageFromType.None, this.damageId, damageAmount, 25, 2f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), this.body.transform.localPosition.y, position, position + aimDirection.normalized * 20f, null, null, 0f, this.damageElementalType, true);
				this.RpcCreateBulletFx(firePosition, aimDirection.normalized);
			}
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
		this.gunRecoilOffset = Vector2.MoveTowards(this.gunRecoilOffset, Vector2.zero, 5f * Time.deltaTime);
	}

	[ClientRpc(channel = Channels.Unreliable)]
	private void RpcCreateBulletFx(Vector2 position, Vector2 direction)
	{
		SpriteFx spriteFx = SpriteFx.Pool.Spawn(this.bulletFxPrefab, position, null);
		spriteFx.SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(direction)));
		// Recoil pushes the body 0.2 units against the shot; Update_Client pulls it back at 5
		// units per second, so it settles in about 0.04 s.
		this.gunRecoilOffset = -direction * 0.2f;
		bool isOwned = base.isOwned;
		if (isOwned)
		{
			GameCamera.Instance.targetTracker.CreateCameraShaking(position, EShakeCameraType.Impact, direction * 0.2f, 0.05f, 1f);
		}
	}

	public EDamageElementalType damageElementalType;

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

	[Header("Bullet")]
	public GolemGunRotator gunRotator;

	public GameObject bulletPrefab;

	public GameObject bulletFxPrefab;

	public Timer defaultAttackIntervalTimer = new Timer(0.5f);
}
