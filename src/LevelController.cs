/*
 * Tracks a player's level and experience on the server and turns each level gained into a queued
 * Sephirite reward, which counts as one unspent stat point. Experience is added on the server,
 * with clients forwarding it through commands. Each threshold crossed in ExpTableByLevel raises
 * the level by one, and each step spawns a reward, heals, may add storage and plays a sound.
 * Clients follow changes to the synced queue, raising level-up or stat-spent events. Open hands
 * the head of the queue to the avatar, generating its items first if needed, and the class also
 * supplies the experience tooltip text.
 */
using FMODUnity;
using Mirror;
using System;
using UnityEngine;

public struct LevelUpItemPool
{
    public int item1Id;
    public int item2Id;
    public int item3Id;
    public int item4Id;

    public LevelUpItemPool(int _1, int _2, int _3, int _4)
    {
        item1Id = _1;
        item2Id = _2;
        item3Id = _3;
        item4Id = _4;
    }
}

public partial class LevelController : NetworkBehaviour, ITooltip
{
    /// <summary>
    /// Entry n is the cumulative experience needed to leave level n, so level 1 starts at 0 and
    /// needs 800 to reach level 2. With 30 entries, the level-up loop stops at level 30.
    /// </summary>
    public static readonly int[] ExpTableByLevel = { 0, 800, 2600, 4000,
        5700, 7400, 9400, 11600, 13800, 16000, 18400, 20600, 23600,
        26600, 29600, 32600, 35600, 38600, 42000, 45600, 49000, 52600,
        56000, 59600, 63800, 68000, 72200, 76600, 80800, 85200 };

    [SyncVar]
    public int currentLevel = 1;
    [SyncVar]
    public int currentExp = 0;
    /// <summary>
    /// Each queued Sephirite is one unspent level-up reward, so the point count is the queue
    /// length.
    /// </summary>
    public int AvailableStatPoint => levelUpQueue.Count;

    public float Ratio
    {
        get
        {
            if (currentLevel >= ExpTableByLevel.Length)
                return 0;

            // This is progress within the current level. At level 2 with 1700 exp, the result is
            // (1700-800)/(2600-800) = 0.5. At the cap the check above returns 0 instead.
            float totalExp = ExpTableByLevel[currentLevel] - ExpTableByLevel[currentLevel - 1];
            var currentExp = this.currentExp - ExpTableByLevel[currentLevel - 1];
            return currentExp / totalExp;
        }
    }

    public PlayerAvatar Avatar { get; private set; }
    public FarmAbilityController AbilityController { get; private set; }
    public event Action<int> OnLevelUpForServer;
    public event Action<int> OnLevelUpForClient;
    public event Action OnStatIncreasedForClient;

    public int statPerLevel = 4;

    [Header("Level Up Heal")]
    public int levelUpHealPercent = 5;

    public FMODUnity.StudioEventEmitter levelUpSoundEvent;

    [Header("Level Up Inventory Bonus")]
    public int inventoryBonus = 0;

    public readonly SyncList<Sephirite> levelUpQueue = new SyncList<Sephirite>();

    public GameObject levelUpFxPrefab;
    public LocalizedString levelUpString = new LocalizedString("LevelUp");
    public LocalizedString expNameString = new LocalizedString("EXP_Name");
    public LocalizedString expDescriptionString = new LocalizedString("EXP_Description");

    public string Name => expNameString.ToString();

    public string Context
    {
        get
        {
            // For example, at level 3 with 3000 exp this gives the description, then LV : 3 and
            // EXP : 3000 / 4000. Both figures are cumulative, not per level.
            string context = expDescriptionString.ToString() +  "\n\nLV : " + currentLevel.ToString()
                + "\nEXP : ";
            if(currentLevel >= ExpTableByLevel.Length)
            {
                context += "MAX LV";
            }
            else
            {
                context = context + currentExp.ToString() + " / " + ExpTableByLevel[currentLevel].ToString();
            }
            return context;
        }
    }

    private void Awake()
    {
        Avatar = GetComponent<PlayerAvatar>();
        // The handler is removed again in OnDestroy, so each subscription made here is paired with
        // a removal.
        levelUpQueue.Callback += HandleLevelUp;
        AbilityController = GetComponent<FarmAbilityController>();
    }

    private void OnDestroy()
    {
        levelUpQueue.Callback -= HandleLevelUp;
    }

    /// <summary>
    /// levelUpQueue callback: an added Sephirite is a level up (its effect plays and
    /// OnLevelUpForClient is raised); a removed one is a spent stat point.
    /// </summary>
    void HandleLevelUp(SyncList<Sephirite>.Operation op, int index, Sephirite oldItem, Sephirite newItem)
    {
        if (op == SyncList<Sephirite>.Operation.OP_ADD)
        {
            if (levelUpFxPrefab)
                SpriteFx.Pool.Spawn(levelUpFxPrefab, transform.position, gameObject);
            OnLevelUpForClient?.Invoke(currentLevel);
        }
        else if (op == SyncList<Sephirite>.Operation.OP_REMOVEAT)
        {
            OnStatIncreasedForClient?.Invoke();
        }
    }

    /// <summary>
    /// Overwrites level and exp directly. No level-up runs even if exp already passes the next
    /// threshold; that waits until the next AddExp.
    /// </summary>
    public void Initialize(int level, int exp)
    {
        if (isServer)
        {
            LocalInitialize(level, exp);
        }
        else
        {
            CmdInitialize(level, exp);
        }
    }

    [Command]
    void CmdInitialize(int level, int exp)
    {
        LocalInitialize(level, exp);
    }

    void LocalInitialize(int level, int exp)
    {
        // Discarding the queue resets pending stat points to zero along with the new level.
        levelUpQueue.Clear();

        currentLevel = level;
        currentExp = exp;
    }

    /// <summary>
    /// Non-server callers go through the command, which Mirror runs on the server where the
    /// SyncVars can change.
    /// </summary>
    public void AddExp(int exp)
    {
        if (isServer)
        {
            LocalAddExp(exp);
        }
        else
        {
            CmdAddExp(exp);
        }
    }

    [Command]
    void CmdAddExp(int exp)
    {
        LocalAddExp(exp);
    }

    [Server]
    void LocalAddExp(int exp)
    {
        currentExp += exp;

        // The ability controller gets the raw amount, separate from the level math below.
        if(AbilityController)
        {
            AbilityController.AddExp(exp);
        }

        // This loops so that one large gain can give several levels. Level 1 with 0 exp plus 3000
        // passes 800 and 2600 and ends at level 3 with two rewards. The level rises before
        // LevelUpOnServer, so that method sees the new level.
        while (currentLevel < ExpTableByLevel.Length && currentExp >= ExpTableByLevel[currentLevel])
        {
            ++currentLevel;
            LevelUpOnServer();
        }
    }

    /// <summary>
    /// The reward is spawned with the same owner as this object and then queued. Adding it to the
    /// synced list is what clients react to in HandleLevelUp.
    /// </summary>
    public void GenerateItem(int seed)
    {
        GameObject prefab = Resources.Load<GameObject>("Sephirite/Sephirite_LVUP");
        var instance = GameObject.Instantiate(
            prefab,
            // 되도록이면 보이면 안되서 좀 멀리 떨어진 임시 위치에 놓자
            new Vector3(-1000, -1000),
            Quaternion.identity);
        var sephirite = instance.GetComponent<Sephirite>();
        sephirite.Initialize(seed);
        NetworkServer.Spawn(instance, gameObject);
        levelUpQueue.Add(sephirite);
    }

    public void LevelUpOnServer()
    {
        // The seed adds the new level to the avatar's id, so each level's reward for this avatar
        // gets a different seed.
        GenerateItem(Avatar.RandomID + currentLevel);

        // 레벨업시 채력 회복
        int healPercent = levelUpHealPercent;
        // Hard mode may subtract from the heal. With the default 5 and a reduction of 3, the heal
        // is 2 percent. A reduction of 8 gives -3, which is clamped to 0, so no heal happens.
        if (DungeonManager.Instance)
        {
            if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("REDUCELVUPHEAL", out int reduceHeal))
                healPercent -= reduceHeal;
        }

        if (healPercent < 0)
            healPercent = 0;

        if (healPercent > 0)
            Avatar.HealPercent(healPercent, true);

        if (inventoryBonus > 0)
        {
            int gap = 99999;
            // Bonus 1 adds a slot every 4th level, 2 every 3rd, and 3 or more every 2nd. With
            // bonus 1, slots come at levels 4, 8, 12 and so on.
            switch (inventoryBonus)
            {
                case 1: gap = 4; break;
                case 2: gap = 3; break;
                default: gap = 2; break;
            }
            if (currentLevel % gap == 0)
            {
                Avatar.Inventory.AddStorage(1);
            }
        }

        // With no owning client connection, the sound plays on this instance. Otherwise the target
        // RPC plays it only on the owner's client.
        if (connectionToClient == null)
        {
            if (levelUpSoundEvent)
                levelUpSoundEvent.Play();
        }
        else
        {
            TargetLevelUp(connectionToClient);
        }

        // Raised last, after the reward, heal and storage steps.
        OnLevelUpForServer?.Invoke(currentLevel);
    }

    [TargetRpc]
    void TargetLevelUp(NetworkConnectionToClient conn)
    {
        if (levelUpSoundEvent)
            levelUpSoundEvent.Play();
    }

    /// <summary>
    /// Index 0 is read directly, so at least one reward must be queued. Clients ask that reward to
    /// generate its items through its own command.
    /// </summary>
    public void GenerateItemsForReopen()
    {
        if (isServer)
        {
            if (!levelUpQueue[0].isGenerated)
                levelUpQueue[0].GenerateItems(Avatar.gameObject);
        }
        else
        {
            if (!levelUpQueue[0].isGenerated)
                levelUpQueue[0].CmdGenerateItemForOpen(Avatar.gameObject);
        }
    }

    public void Open()
    {
        // Returns early while the reward panel is already open.
        if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
            return;

        if (isServer)
        {
            if (!levelUpQueue[0].isGenerated)
                levelUpQueue[0].GenerateItems(Avatar.gameObject);
        }
        else
        {
            if (!levelUpQueue[0].isGenerated)
                levelUpQueue[0].CmdGenerateItemForOpen(Avatar.gameObject);
        }

        // Only the head of the queue is handed to the avatar, together with this controller.
        Avatar.AcquireSephiriteReward(levelUpQueue[0], this);
    }
}
