/*
 * Serializable group with an id, an enabled flag and traveler IDs.
 */
using UnityEngine;

[System.Serializable]
public class TravelersGroup
{
	public int id;
	public bool enabled = true;
	public SocialIDEntity[] travelers = new SocialIDEntity[0];
}
