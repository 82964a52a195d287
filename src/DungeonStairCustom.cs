/*
 * Sends the player who interacts with this object to a named floor and spawn point, or hands both
 * names to a demo-check request when isDemoCheck is set. Awake hooks MoveTo and CheckInteractable
 * into the required Interactable's events, and OnDestroy unhooks them. Export and Import
 * round-trip the destination through a stairCustom XML element.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

[RequireComponent(typeof(Interactable))]
public class DungeonStairCustom : MonoBehaviour, IXml
{
	private void Awake()
	{
		this.interactable = base.GetComponent<Interactable>();
		this.interactable.OnInteraction += this.MoveTo;
		this.interactable.CheckInteractable += this.CheckInteractable;
	}

	private void OnDestroy()
	{
		this.interactable.OnInteraction -= this.MoveTo;
		this.interactable.CheckInteractable -= this.CheckInteractable;
	}

	private bool CheckInteractable()
	{
		// Returns false when either name is null, empty or whitespace, and this is the answer the
		// Interactable's CheckInteractable event receives.
		return !string.IsNullOrWhiteSpace(this.floorName) && !string.IsNullOrWhiteSpace(this.spawnPointId);
	}

	// Token: 0x0600032E RID: 814 RVA: 0x0000D460 File Offset: 0x0000B660
	public void MoveTo(GameObject actor)
	{
		PlayerAvatar playerAvatar;
		if (!actor.TryGetComponent(out playerAvatar))
		{
			return;
		}
		// The demo-check path returns before any floor lookup, so floorName is passed on as a
		// plain string here.
		if(this.isDemoCheck)
		{
			playerAvatar.RequestDemoCheckMoveFloor(this.floorName, this.spawnPointId);
			return;
		}
		// A floor name that DungeonManager cannot resolve is logged, and the move is abandoned.
		FloorData floorData = DungeonManager.Instance.FindFloorByName(this.floorName);
		if (floorData == null)
		{
			Debug.LogError(this.floorName + " : 장소 찾을 수 없음");
			return;
		}
		DungeonManager.Instance.MoveFloor(playerAvatar, floorData.guid, this.spawnPointId, 0, true, true, false, false);
	}

	public XElement Export()
	{
		XElement xelement = new XElement("stairCustom");
		xelement.Add(new XElement("floorName", this.floorName));
		// The spawn point id is trimmed on export, and Import trims it again on read.
		xelement.Add(new XElement("spawnPoint", this.spawnPointId.Trim()));
		return xelement;
	}

	public void Import(XElement element)
	{
		XElement xelement = element.Element("stairCustom");
		if (xelement != null)
		{
			XElement xelement2 = xelement.Element("floorName");
			if (xelement2 != null)
			{
				this.floorName = xelement2.Value;
			}
			// The spawnPoint child is read without a presence check, so Import expects it whenever
			// stairCustom exists.
			this.spawnPointId = xelement.Element("spawnPoint").Value.Trim();
		}
	}

	// Token: 0x0400039C RID: 924
	[Header("계단이 향하는 곳")]
	public string floorName = "Moleland_Station";

	public string spawnPointId = "FLOORSTARTING";

	public FMODUnity.StudioEventEmitter moveSoundEvent;

	[Header("데모 메시지 활성화")]
	public bool isDemoCheck;

	private Interactable interactable;
}
