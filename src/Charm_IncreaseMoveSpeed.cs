/*
 * Grants a move speed bonus per level and reads the move speed multiplier from
 * moveSpeedMultiplier, writing it through NetworkmoveSpeedMultiplier. Inspector switches can also
 * block dashing and running, block fast movement on players, and show a system message, an emoji
 * and a sound. Another switch spawns a networked water bucket. Disabling undoes the reversible
 * parts, while level changes only swap the speed bonus.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class Charm_IncreaseMoveSpeed : Charm_Basic
{
    public StudioEventEmitter enableSound;
    public bool createEmoji;
    public LocalizedString enableString = new("");
    public float[] moveSpeedByLevel = { 0.05f, 0.1f, 0.15f, 0.2f };

    /// <summary>
    /// 대쉬를 비활성화시키는지 여부
    /// </summary>
    public bool restrictRun;

    /// <summary>
    /// When set, the avatar loses fast movement while the charm is enabled; this only takes effect
    /// on a PlayerAvatar.
    /// </summary>
    public bool restrictFastMove;

    public GameObject bucketPrefab;
    WaterBucket bucketObject;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueStr;
        // Values are fractions shown as percents, so 0.05 times 100 prints as "+5".
        if (showAllLevel == false) valueStr = (moveSpeedByLevel.SafeRandomAccess(LevelToIdx(level)) * 100).ToString("+0.#;-#.#");
        else valueStr = (moveSpeedByLevel.SafeRandomAccess(0) * 100).ToString("+0.#;-#.#") + "→" + (moveSpeedByLevel.SafeRandomAccess(maxLevel) * 100).ToString();
        return new Loc.KeywordValue[] { new Loc.KeywordValue("MOVE_SPEED", valueStr, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (restrictRun)
        {
            NetworkAvatar.CanDash.SetValue(false);
            // NetworkCanRun is decremented here and incremented on disable, so the two must stay
            // paired for running to come back.
            NetworkAvatar.NetworkCanRun--;
            Debug.Log("Avatar.CanRun" + NetworkAvatar.CanRun.IsTrue());
        }

        if (restrictFastMove)
        {
            PlayerAvatar player = NetworkAvatar as PlayerAvatar;
            if (player)
                player.CanFastMove.SetValue(false);
        }

        // At level index 1 with the default table and a multiplier of 1.0, this writes 1.1.
        NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[CurrentLevelToIdx()];

        if (NetworkAvatar is PlayerAvatar && enableString.key != "")
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(enableString.ToString(), 2.5f);
        }

        if (createEmoji)
        {
            NetworkAvatar.CreateEmoji(UnitAvatar.EEmoji.ComicSweat);
        }

        if (enableSound)
        {
            enableSound.Play();
        }

        if (bucketPrefab && NetworkAvatar is PlayerAvatar)
        {
            // The bucket is created locally and given its owner, then spawned through
            // NetworkServer so it exists on clients too.
            var bucketGo = Instantiate(bucketPrefab, NetworkAvatar.transform.position, Quaternion.identity);
            this.bucketObject = bucketGo.GetComponent<WaterBucket>();
            bucketObject.SetOwner(NetworkAvatar);
            NetworkServer.Spawn(bucketGo);
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (restrictRun)
        {
            NetworkAvatar.CanDash.SetValue(true);
            NetworkAvatar.NetworkCanRun++;
            Debug.Log("Avatar.CanRun" + NetworkAvatar.CanRun.IsTrue());
        }

        if (restrictFastMove)
        {
            PlayerAvatar player = NetworkAvatar as PlayerAvatar;
            if (player)
                player.CanFastMove.SetValue(true);
        }

        if (bucketObject)
        {
            NetworkServer.Destroy(bucketObject.gameObject);
            // Clearing the reference keeps a later disable from destroying the same object again.
            bucketObject = null;
        }

        NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[CurrentLevelToIdx()];
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // Removes the old level's bonus, then adds the new one; with the default table, going from
        // index 1 to 2 on 1.1 gives 1.0 and then 1.15.
        NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[LevelToIdx(oldLevel)];
        NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[LevelToIdx(newLevel)];
    }
}
