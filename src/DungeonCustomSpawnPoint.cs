/*
 * Marks a dungeon spawn point whose position is this transform plus a 2D offset. Its id and offset
 * can be written to and read back from XML.
 */
using UnityEngine;
using System.Xml.Linq;

public class DungeonCustomSpawnPoint : AreaSpawnPointProp, IXml
{
	public string spawnPointId = "STARTINGPOINT";
	public Vector2 customSpawnOffset = new Vector2(0, 0);

	/// <summary>
	/// Example: at (5, 5, 0) with an offset of (1, -2), the spawn point is (6, 3, 0).
	/// </summary>
	public override Vector3 SpawnPoint => transform.position + new Vector3(customSpawnOffset.x, customSpawnOffset.y, 0);
    public override string SpawnPointId => spawnPointId;

    private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(SpawnPoint, 0.2f);
	}

	public XElement Export()
    {
		XElement result = new XElement("customSpawnPoint");
		// The offset is stored as text via BratavexUtility and read back by ParseToVector2 in
		// Import.
		result.Add(new XElement("spawnPointId", spawnPointId.Trim() ?? ""));
		result.Add(new XElement("spawnOffset", BratavexUtility.Vector2ToString(customSpawnOffset)));
		return result;
	}

    public void Import(XElement element)
    {
        XElement customSpawnPoint = element.Element("customSpawnPoint");
		if (customSpawnPoint != null)
		{
			spawnPointId = customSpawnPoint.Element("spawnPointId").Value.Trim();
        }

		// If the customSpawnPoint element is absent, both the id and the offset keep their current
		// values.
		XElement spawnOffsetElement = customSpawnPoint?.Element("spawnOffset");
        if (spawnOffsetElement != null)
        {
            customSpawnOffset = BratavexUtility.ParseToVector2(spawnOffsetElement.Value);
        }
    }
}
