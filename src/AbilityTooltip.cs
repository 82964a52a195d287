/// <summary>
/// Tooltip data of an equipped farm ability: its id, its tier and the exp gathered towards the
/// next tier.
/// </summary>
public class AbilityTooltip : ITooltip
{
    public int id;
    public int tier;
    public int currentExp;
    public int maxExp;

    public string Name
    {
        get
        {
            FarmAbility prefab = FarmAbilityDatabase.FindAbilityPrefab(id);
            return prefab ? prefab.Name : "";
        }
    }

    public string Context
    {
        get
        {
            FarmAbility prefab = FarmAbilityDatabase.FindAbilityPrefab(id);
            return prefab ? prefab.GetEffect(tier) : "";
        }
    }
}
