/*
 * Marks a door direction point in the editor and saves that direction as an XML attribute.
 */
using System.Xml.Linq;
using UnityEngine;

public class DungeonDoorCustomPoint : MonoBehaviour, IXml
{
    public EDoorDir doorDir;

	private void OnDrawGizmos()
	{
		// Top and bottom draw a 6 by 1 horizontal box; left and right draw a 1 by 6 vertical box.
		switch (doorDir)
		{
			case EDoorDir.TOP:
				Gizmos.DrawWireCube(transform.position, new Vector3(6, 1, 0));
				break;
			case EDoorDir.BOTTOM:
				Gizmos.DrawWireCube(transform.position, new Vector3(6, 1, 0));
				break;
			case EDoorDir.LEFT:
				Gizmos.DrawWireCube(transform.position, new Vector3(1, 6, 0));
				break;
			case EDoorDir.RIGHT:
				Gizmos.DrawWireCube(transform.position, new Vector3(1, 6, 0));
				break;
		}
	}

	private void Awake()
	{
		
	}

	public XElement Export()
	{
		// The direction is stored as the enum's integer value.
		return new XElement("dungeonDoorCustomPoint", new XAttribute("dir", (int)doorDir));
	}

	public void Import(XElement element)
	{
		XElement customPoint = element.Element("dungeonDoorCustomPoint");

		// Needs both the element and its dir attribute to be present, since neither is checked for
		// null.
		doorDir = (EDoorDir)int.Parse(customPoint.Attribute("dir").Value);
	}
}
