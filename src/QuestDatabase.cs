/*
 * Loads the main story nodes and destiny quests from resources on first use and answers queries
 * over them, reading clear state from a save profile the caller passes in. Each lookup over the
 * arrays calls Load first. Load checks only mainQuestNodes, so both arrays are filled in the same
 * call. GenerateQuestInstance turns a quest entity into a QuestInstance and builds the chain of
 * follow-up quests by recursion unless the caller supplies the next quest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The quests the game ships: main story steps (Resources/MainQuest), destiny quests
/// (Resources/DestinyQuest) and NPC quests, loaded once on first use. GenerateQuestInstance
/// makes the IQuest a QuestController runs from an entity.
/// </summary>
public static class QuestDatabase
{
    private static MainQuestNodeEntity[] mainQuestNodes;
    private static DestinyQuestEntity[] destinyQuests;

    private static void Load()
    {
        if (mainQuestNodes != null)
        {
            return;
        }
        mainQuestNodes = Resources.LoadAll<MainQuestNodeEntity>("MainQuest");
        destinyQuests = Resources.LoadAll<DestinyQuestEntity>("DestinyQuest");
    }

    public static MainQuestNodeEntity[] GetAllMainQuestNodes()
    {
        Load();
        return mainQuestNodes;
    }

    public static bool IsMainQuestCleared(SaveData save, MainQuestNodeEntity node)
    {
        // A node without a clear switch never counts as cleared. It is listed as current whenever
        // its requirements are met, and it blocks every node that requires it.
        if (save == null || node == null || string.IsNullOrEmpty(node.clearDestinySwitch))
        {
            return false;
        }
        // The clear flag is the node's destiny switch, read from the given profile.
        return save.GetBool("DestinySwitch_" + node.clearDestinySwitch, false);
    }

    /// <summary>The steps not cleared yet whose required steps are all cleared.</summary>
    public static List<MainQuestNodeEntity> GetCurrentMainQuestNode(SaveData save)
    {
        Load();
        List<MainQuestNodeEntity> current = new List<MainQuestNodeEntity>();
        foreach (MainQuestNodeEntity node in mainQuestNodes)
        {
            if (IsMainQuestCleared(save, node))
            {
                continue;
            }
            // Null entries are skipped, and All is true on an empty array, so a node with no
            // requirements is current until it is cleared. For example, if B requires A, B is
            // listed only once A's switch is true.
            if (node.requiredNodes.All(required => required == null || IsMainQuestCleared(save, required)))
            {
                current.Add(node);
            }
        }
        return current;
    }

    public static DestinyQuestEntity FindDestinyQuestByID(string id)
    {
        Load();
        // Gives the first match in load order, or null when no quest has the id.
        return destinyQuests.FirstOrDefault(quest => quest.id == id);
    }

    public static IEnumerable<DestinyQuestEntity> FindDestinyQuestByNPC(string socialID)
    {
        Load();
        // The filter runs lazily on each enumeration and yields nothing when no quest belongs to
        // the NPC.
        return destinyQuests.Where(quest => quest.npcSocialID == socialID);
    }

    public static IEnumerable<DestinyQuestEntity> GetAllStartingDestinyQuest()
    {
        Load();
        return destinyQuests.Where(quest => quest.isStartingQuest);
    }

    public static bool ContainsStartingDestinyQuest(DestinyQuestEntity entity)
    {
        // Reads only the entity's flag, so it needs no Load.
        return entity != null && entity.isStartingQuest;
    }

    /// <summary>A running copy of the quest; nextQuest overrides the quest that follows it.</summary>
    public static IQuest GenerateQuestInstance(QuestEntity entity, IQuest nextQuest)
    {
        if (entity == null)
        {
            return null;
        }
        // Without an override, each step builds a fresh instance of the entity's own follow-up,
        // continuing until nextQuest is null.
        IQuest next = nextQuest ?? GenerateQuestInstance(entity.nextQuest, null);
        return new QuestInstance(entity.id, false, next, entity.questName, entity.questDescription,
            entity.rewards, entity.objectives, entity.failCriterias);
    }

    public static IQuest GenerateQuestInstance(DestinyQuestEntity entity, IQuest nextQuest)
    {
        if (entity == null)
        {
            return null;
        }
        IQuest next = nextQuest ?? GenerateQuestInstance(entity.nextQuest, null);
        // The same as the other overload, except that the instance is marked as a destiny quest.
        return new QuestInstance(entity.id, true, next, entity.questName, entity.questDescription,
            entity.rewards, entity.objectives, entity.failCriterias);
    }

    private class QuestInstance : IQuest
    {
        private readonly QuestReward[] rewards;
        private readonly QuestCheckMethod[] objectives;
        private readonly QuestCheckMethod[] failCriterias;

        public string ID { get; }
        public bool IsDestinyQuest { get; }
        public IQuest NextQuest { get; }
        public LocalizedString QuestName { get; }
        public LocalizedString QuestDescription { get; }

        public QuestInstance(string id, bool isDestinyQuest, IQuest nextQuest, LocalizedString questName,
            LocalizedString questDescription, QuestReward[] rewards, QuestCheckMethod[] objectives,
            QuestCheckMethod[] failCriterias)
        {
            ID = id;
            IsDestinyQuest = isDestinyQuest;
            NextQuest = nextQuest;
            QuestName = questName;
            QuestDescription = questDescription;
            // Null arrays become empty arrays, so the counts read 0 and callers can loop without
            // null checks.
            this.rewards = rewards ?? new QuestReward[0];
            this.objectives = objectives ?? new QuestCheckMethod[0];
            this.failCriterias = failCriterias ?? new QuestCheckMethod[0];
        }

        public QuestReward[] GetQuestRewards() => rewards;
        public int ObjectivesCount => objectives.Length;
        /// <summary>
        /// Hands out the entity's objective itself, not a copy. The index must be below
        /// ObjectivesCount.
        /// </summary>
        public QuestCheckMethod GetObjectivePrefab(int i) => objectives[i];
        public int FailCriteriasCount => failCriterias.Length;
        public QuestCheckMethod GetFailCriteriaPrefab(int i) => failCriterias[i];
    }
}
