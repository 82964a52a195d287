using UnityEngine;

/// <summary>
/// One kind of monster a spawner can place: the unit prefabs to pick from, its faction, its
/// entrance, how much super armor it gets and, for named monsters, the names and greetings to
/// draw from. Its asset name is the id that UnitDatabase finds it by.
/// </summary>
[CreateAssetMenu(fileName = "New Spawn Entity", menuName = "Bratavex/AvatarSpawnEntity")]
public class AvatarSpawnEntity : ScriptableObject
{
    [Header("Spawn")]
    public UnitAvatar[] spawnTargets = new UnitAvatar[0];
    public Faction faction;
    public AvatarSpawn_Apperance apperance;

    [Header("Super Armor (percent of MaxHp)")]
    public int superArmorPercent;

    [Header("Social ID")]
    public bool canHaveSocialId;
    public LocalizedString[] randomNames = new LocalizedString[0];
    public LocalizedString[] randomAggressiveGreetings = new LocalizedString[0];

    /// <summary>
    /// Creates (but does not network-spawn) the unit of spawnTargets[index] at the position, in
    /// the entity's faction. With doAppear and an entrance the unit starts hidden; the entrance's
    /// Appear shows it.
    /// </summary>
    public UnitAvatar Spawn(int index, Vector3 position, Transform parent = null, bool doAppear = false)
    {
        var unit = Instantiate(spawnTargets[index], position, Quaternion.identity, parent);
        if (faction)
        {
            unit.Networkfaction = faction.name;
        }
        if (doAppear && apperance && unit.TopdownActor && unit.TopdownActor.bodyWrapper)
        {
            unit.TopdownActor.bodyWrapper.gameObject.SetActive(false);
        }
        return unit;
    }
}
