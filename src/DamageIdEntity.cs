/*
 * Asset that gives one damage source an id, a localized name, an icon and a category, and can be
 * created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Damage ID", menuName = "DamageId")]
public class DamageIdEntity : ScriptableObject
{
	public enum ECategory
	{
		Weapon,
		Magic,
		Charm,
		Ability,
		Unknown
	}

	public string id = "Charm_XXXX";

	public LocalizedString aName = new LocalizedString("DamageId_XXXX_Name");

	public Sprite icon;

	public ECategory category = ECategory.Magic;
}
