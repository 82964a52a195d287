/*
 * Editor-created asset describing one elemental: its id, effect script name and particle prefab,
 * with display text fetched through localization keys built from the id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Elemental", menuName = "Elemental")]
public class ElementalEntity : ScriptableObject
{
    public string id;
    public string scriptNameOfElementalEffect;

    [Header("Particle System")]
    public GameObject elementalPraticlePrefab;

    public string Name { get { return Loc._("Elemental_" + id + "_Name"); } }
    public string Description { get { return Loc._("Elemental_" + id + "_Description"); } }
}
