/*
 * While the avatar guards with a sword-and-shield weapon, this raises MP regeneration by a
 * per-level amount and slows the avatar by a fixed moveSpeed. It also shows an orbiting spirit
 * during the guard. OnUpdate watches the guard animation flag and applies or undoes both stat
 * changes once per guard. It tells clients through ClientRpcs to create or remove the spirit,
 * which Update_Client then moves around the avatar.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class Charm_IncreaseMpRegenOnGuard : Charm_Basic
{
	public int[] addMapRegenByLevel = new int[] { };

    /// <summary>
    /// 이동속도
    /// </summary>
    public float moveSpeed = 0.5f;

    /// <summary>
    /// 원본과의 거리
    /// </summary>
    public float radius = 0.75f;

    /// <summary>
    /// 초당 각도
    /// </summary>
    public float angleSpeed = 720;

    [Header("Spirit")]
    public GameObject spiritPrefab;
    public GameObject spiritCreateFxPrefab;
    public GameObject spiritParticleFxPrefab;

    /// <summary>
    /// True while the guard bonus is applied; the add and remove steps check it so neither runs
    /// twice in a row.
    /// </summary>
    bool onApplied;
    /// <summary>
    /// Orbit angle, advanced by angleSpeed times the frame time in Update_Client.
    /// </summary>
    float angle;
	SpriteFx spirit;
    /// <summary>
    /// Set only in RpcDestroySpirit, so it holds the effect left behind when the spirit is removed.
    /// </summary>
    SpriteFx spiritCreateFx;
    public Timer particleFxTimer = new Timer(0.2f);

	protected override void OnUpdate()
    {
        base.OnUpdate();

        int idx = CurrentLevelToIdx();

        if (WeaponController && WeaponController.currentWeapon)
        {
            WeaponSimple_SwordAndShield swordShield = WeaponController.currentWeapon as WeaponSimple_SwordAndShield;
            if (swordShield != null)
            {
                if (swordShield.isGuardAnimationTurnedOn && !onApplied) 
                {
                    onApplied = true;
                    NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMapRegenByLevel[idx]);
                    // Subtracting 0.5 from a multiplier of 1.0 leaves 0.5 while guarding; the
                    // matching add below restores it.
                    NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeed;
                    RpcCreateSpirit();
                }
                if (!swordShield.isGuardAnimationTurnedOn && onApplied)
                {
                    onApplied = false;
                    NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMapRegenByLevel[idx]);
                    NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeed;
                    RpcDestroySpirit();
                }
            }
        }
    }
    protected override void Update_Client()
    {
        base.Update_Client();

        if (NetworkAvatar == false) return;

        angle += angleSpeed * Time.deltaTime;
        Vector3 dir = BratavexUtility.GetVector3FromAngle(angle);
        // Halving y squashes the orbit vertically to half its horizontal extent.
        dir.y *= 0.5f;

        if (spiritCreateFx != null && spiritCreateFx.IsSpawned)
        {
            // MoveTowards caps the step at 5 units per second, so the effect trails toward its
            // orbit point instead of snapping onto it.
            spiritCreateFx.transform.position = Vector3.MoveTowards(spiritCreateFx.transform.position, NetworkAvatar.transform.position + dir * radius, 5 * Time.deltaTime);
        }

        if (spirit != null && spirit.IsSpawned)
        {
            spirit.transform.position = Vector3.MoveTowards(spirit.transform.position, NetworkAvatar.transform.position + dir * radius, 5 * Time.deltaTime);

            // Spawns a trail particle at the spirit each time particleFxTimer.Update reports that
            // its interval has passed.
            if (particleFxTimer.Update(Time.deltaTime))
            {
                SpriteFx fxParticle = SpriteFx.Pool.Spawn(spiritParticleFxPrefab, spirit.transform.position);
                if (fxParticle != null)
                {
                    fxParticle.SetBodyYPos(0.25f);
                }
            }
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        if (showAllLevel == false) valueStr = addMapRegenByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        else valueStr = addMapRegenByLevel.SafeRandomAccess(0).ToString() + "→" + addMapRegenByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("MP", valueStr.ToString(), GetPositiveColor(virtualLevelOffset)) ,
            new Loc.KeywordValue("SPEED", (moveSpeed * 100).ToString("#.#")),
        };
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
		int idx = CurrentLevelToIdx();
        // Only undoes the bonus if the guard was active, so disabling while not guarding changes
        // nothing.
        if (onApplied)
        {
            onApplied = false;
            NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMapRegenByLevel[idx]);
            NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeed;
            RpcDestroySpirit();
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
		// Only the regen is swapped, because the slow from moveSpeed is the same at every level.
		if (onApplied == false)
			return;
		int idxPrev = LevelToIdx(oldLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, -addMapRegenByLevel[idxPrev]);
		int idxNext = LevelToIdx(newLevel);
		NetworkAvatar.AddCustomStat(ECustomStat.MPRegen, addMapRegenByLevel[idxNext]);
	}

    [ClientRpc]
    void RpcCreateSpirit()
    {
        // The spirit == null check keeps a repeated call from spawning a second spirit.
        if (spiritPrefab != null && spirit == null && NetworkAvatar != null)
        {
            spirit = SpriteFx.Pool.Spawn(spiritPrefab, NetworkAvatar.transform.position);
            spirit.SetBodyYPos(0.25f);
            SpriteFx fxCreate = SpriteFx.Pool.Spawn(spiritCreateFxPrefab, spirit.transform.position + Vector3.down * 0.00001f);
            fxCreate.SetParent(spirit.transform);
            fxCreate.SetBodyYPos(0.25f);
        }
    }

    [ClientRpc]
    void RpcDestroySpirit()
    {
        if (spirit)
        {
            // The fade effect is stored in spiritCreateFx so Update_Client keeps moving it along
            // the orbit while it stays spawned.
            spiritCreateFx = SpriteFx.Pool.Spawn(spiritCreateFxPrefab, spirit.transform.position + Vector3.down * 0.00001f);
            spiritCreateFx.SetBodyYPos(0.25f);
            spirit.Despawn();
            spirit = null;
        }
    }
}
