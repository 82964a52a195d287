/*
 * Asset holding a faction's localized name, flavor text, icon and alignment; FactionDatabase keys
 * each faction by its asset name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Faction", menuName = "Faction")]
public class Faction : ScriptableObject
{
    public LocalizedString aName = new LocalizedString("Faction_0000_Name");
    public LocalizedString aFlavorText = new LocalizedString("Faction_0000_FlavorText");
    public Sprite icon;
    public EFactionAlignment alignment;
}
