using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Awake reads Interactable without a null check, so the required component must be present.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class DungeonStair : AreaSpawnPointProp, IXml
{
	/// <summary>
	/// The spawn point is the stair's position plus the offset. For example, a stair at (3,5,0)
	/// with the default offset of down gives (3,4,0).
	/// </summary>
	public override Vector3 SpawnPoint
	{
		get
		{
			return base.transform.position + this.spawnPointOffset;
		}
	}

	public override string SpawnPointId
	{
		get
		{
			return this.spawnPointId;
		}
	}

	// Token: 0x0600031F RID: 799 RVA: 0x0000C91A File Offset: 0x0000AB1A
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(this.SpawnPoint, 0.2f);
	}

	/// <summary>
	/// Hooks into the interactable here and unhooks in OnDestroy. Both handlers must stay paired or
	/// a destroyed stair stays subscribed.
	/// </summary>
	private void Awake()
	{
		this.interactable = base.GetComponent<Interactable>();
		this.interactable.OnInteraction += this.MoveTo;
		this.interactable.CheckInteractable += this.IsInteractable;
	}

	protected override void Start()
	{
		base.Start();
		// Only upward stairs mark their map element as used. Downward stairs do not.
		if (this.stairDir == EStairDir.Up)
		{
			base.MapElementUse(true);
		}
		if (this.animator)
		{
			this.animator.SetTransition(this.GetTransitions());
		}
		// Extra animators get their own list from a fresh call. Each one gets separate transition
		// objects rather than sharing the list used for the main animator.
		foreach (Animator2D_Basic animator2D_Basic in this.otherAnimators)
		{
			animator2D_Basic.SetTransition(GetTransitions());
		}
	}

	// Token: 0x06000322 RID: 802 RVA: 0x0000C9A9 File Offset: 0x0000ABA9
	protected override void OnDestroy()
	{
		base.OnDestroy();
		this.interactable.OnInteraction -= this.MoveTo;
		this.interactable.CheckInteractable -= this.IsInteractable;
	}

	// Token: 0x06000323 RID: 803 RVA: 0x0000C9E0 File Offset: 0x0000ABE0
	private List<FSMTransitionMetadata> GetTransitions()
	{
		List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
		// The state machine goes IDLE to CLOSE while locked, then CLOSE to OPEN once unlocked,
		// then returns to IDLE unconditionally.
		list.Add(new FSMTransitionMetadata("IDLE", "CLOSE", new FSMTransitionCriteria(() => this.isLocked), false));
		list.Add(new FSMTransitionMetadata("CLOSE", "OPEN", new FSMTransitionCriteria(() => !this.isLocked), false));
		list.Add(new FSMTransitionMetadata("OPEN", "IDLE", new FSMTransitionCriteria(() => true), true));
		return list;
	}

	// Token: 0x06000325 RID: 805 RVA: 0x0000CB20 File Offset: 0x0000AD20
	public void MoveTo(GameObject actor)
	{
		// Actors without a PlayerAvatar are ignored silently.
		PlayerAvatar component = actor.GetComponent<PlayerAvatar>();
		if (!component)
		{
			return;
		}
		// Sends the player to the world map from this stair's position. spawnPointId is not used
		// here.
		component.RequestWorldMap(this.transform.position, moveSoundIdx, false);
	}

	// Token: 0x06000326 RID: 806 RVA: 0x0000CF2C File Offset: 0x0000B12C
	public XElement Export()
	{
		XElement xelement = new XElement("stair");
		xelement.Add(new XElement("spawnPointOffset", BratavexUtility.Vector3ToString(this.spawnPointOffset)));
		// The target is trimmed on export and again on import. Stray whitespace never survives a
		// round trip.
		xelement.Add(new XElement("target", this.spawnPointId.Trim()));
		// The lock state is written as 1 or 0. Import treats only 1 as locked.
		xelement.Add(new XElement("isLocked", string.Format("{0}", this.isLocked ? 1 : 0)));
		xelement.Add(new XElement("unlockKey", this.unlockKey));
		xelement.Add(new XElement("unlockKeyName", this.unlockKeyName.key));
		return xelement;
	}

	// Token: 0x06000327 RID: 807 RVA: 0x0000CFE4 File Offset: 0x0000B1E4
	public void Import(XElement element)
	{
		// A missing stair element leaves every field unchanged. A stair element without a target
		// throws, because the target is read without a null check.
		XElement xelement = element.Element("stair");
		if (xelement != null)
		{
			this.spawnPointId = xelement.Element("target").Value.Trim();
			XElement xelement2 = xelement.Element("spawnPointOffset");
			if (xelement2 != null)
			{
				this.spawnPointOffset = BratavexUtility.ParseToVector3(xelement2.Value);
			}
			XElement xelement3 = xelement.Element("isLocked");
			if (xelement3 != null)
			{
				// A value that is not an integer makes int.Parse throw. Any integer other than 1
				// means unlocked.
				this.isLocked = int.Parse(xelement3.Value) == 1;
			}
			XElement xelement4 = xelement.Element("unlockKey");
			if (xelement4 != null)
			{
				this.unlockKey = xelement4.Value;
			}
			XElement xelement5 = xelement.Element("unlockKeyName");
			if (xelement5 != null)
			{
				this.unlockKeyName.key = xelement5.Value;
			}
		}
	}
	
	/// <summary>
	/// Only downward stairs can be used. Upward stairs never trigger MoveTo through the
	/// interactable.
	/// </summary>
	private bool IsInteractable()
	{
		return this.stairDir == EStairDir.Down;
	}

	// Token: 0x04000380 RID: 896
	[Header("Spawn Point")]
	public Vector3 spawnPointOffset = Vector3.down;

	// Token: 0x04000381 RID: 897
	public string spawnPointId = "STAIR_DOWN";

	// Token: 0x04000382 RID: 898
	[Header("이동 시 사운드")]
	public int moveSoundIdx;

	// Token: 0x04000388 RID: 904
	[Header("계단이 향하는 곳")]
	public EStairDir stairDir;

	// Token: 0x04000389 RID: 905
	[Header("이전 층으로")]
	public LocalizedString cannotGoBackString = new LocalizedString("Think_CannotGoBack");

	// Token: 0x0400038A RID: 906
	public FMODUnity.StudioEventEmitter moveSoundEvent;

	// Token: 0x0400038B RID: 907
	[Header("잠김")]
	public bool isLocked;

	// Token: 0x04000390 RID: 912
	public string unlockKey = "";

	// Token: 0x04000391 RID: 913
	public LocalizedString unlockKeyName = new LocalizedString("Key_XXXX");

	// Token: 0x04000392 RID: 914
	public LocalizedString lockedMessage = new LocalizedString("SystemMessage_Locked");

	// Token: 0x04000393 RID: 915
	public LocalizedString unlockMessage = new LocalizedString("SystemMessage_Unlock");

	// Token: 0x04000394 RID: 916
	public GameObject unlockFxPrefab;

	// Token: 0x04000397 RID: 919
	public Animator2D_SpriteRenderer animator;

	// Token: 0x04000399 RID: 921
	public List<Animator2D_Basic> otherAnimators = new List<Animator2D_Basic>();

	// Token: 0x0400039A RID: 922
	private Interactable interactable;
}
