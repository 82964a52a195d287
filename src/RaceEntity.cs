/*
 * ScriptableObject asset describing one race: its id, which RaceDatabase uses as the key, plus
 * lobby and stage assets, the starting floor and spawn point, an optional fixed time of day and
 * related settings. The nested ScenarioTooltip exposes two localized strings through ITooltip.
 */
using Febucci.UI;
using UnityEngine;

[CreateAssetMenu(fileName = "New Race", menuName = "Race")]
public class RaceEntity : ScriptableObject
{
    public int id;
    [Header("Main Quest Required (0 = Any)")] public int mainQuestProgressRequired;

    [Header("Lobby Stage")] public StageEntity lobbyStage;

    public FactionRelationEntity defaultRelation;

    [Header("Fixed Daytime")] public bool startsWithFixedTime;
    public bool enhancedDisturbance;

    public int actualChapterNum = 1;
    public string startingFloorName = "TheRabbittown";
    public string startingSpawnPoint = "STARTINGPOINT";
    public string startingFloorNameFromMultiZone = "TheRabbittown";

    /// <summary>
    /// Arrays start empty rather than null, so a newly created asset can be looped over without
    /// null checks.
    /// </summary>
    [Header("Stages")] public StageEntity[] stages = new StageEntity[0];

    [Header("Side Stages")] public StageEntity[] sideStages = new StageEntity[0];

    [Header("InvinciblePlace : Heal")] public string[] healPlaces = new string[0];

    [Range(0f, 1f)] public float fixedTime = 0.5f;

    // Tooltip
    public class ScenarioTooltip : ITooltip
    {
        private LocalizedString title;
        public string Name => title.ToString();


        private LocalizedString context;
        public string Context => context.ToString();

        public ScenarioTooltip(LocalizedString name, LocalizedString description)
        {
            title = name;
            context = description;
        }
    }
}
