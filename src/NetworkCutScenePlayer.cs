/*
 * On the server, it checks four times a second whether to start a cut scene, either from a switch
 * or from a player spawner standing inside one of the area rectangles. PlayCutScene records that
 * the scene has played, sets the synced isPlaying flag and runs a coroutine through the nodes of
 * the named graph. That coroutine mirrors each node to non-host clients by RPC. The isPlaying hook
 * on each peer hides the HUD, opens the letterbox and blocks input, then undoes all of it when the
 * flag clears. OnDestroy does the same undo if the letterbox is still on. Export and Import save
 * the main area and the trigger settings as XML.
 */
using System.Collections;
using System.Xml.Linq;
using Cysharp.Threading.Tasks;
using Mirror;
using UnityEngine;

public class NetworkCutScenePlayer : NetworkBehaviour, IXml
{
	/// <summary>
	/// Set on the server when a scene starts, and cleared when the graph is not found or the node
	/// walk finishes.
	/// </summary>
	public static NetworkCutScenePlayer CurrentPlayingServerside
	{
		get;
		private set;
	}

	/// <summary>
	/// The rectangles are offsets from this transform, with LB as the lower-left corner and RT as
	/// the upper-right corner, and all edges inclusive. Example: with the transform at (100, 0) the
	/// default area spans x 80..120 and y -2..2, so a spawner at (119, 1) is inside. Extra areas
	/// pair LB[i] with RT[i], and the loop stops at the shorter array, so an unpaired corner is
	/// ignored.
	/// </summary>
	private bool IsPlayerInCutSceneArea(Vector3 playerPosition)
	{
		if (playerPosition.x >= base.transform.position.x + cutSceneAreaLB.x && playerPosition.x <= base.transform.position.x + cutSceneAreaRT.x && playerPosition.y >= base.transform.position.y + cutSceneAreaLB.y && playerPosition.y <= base.transform.position.y + cutSceneAreaRT.y)
		{
			return true;
		}
		for (int i = 0; i < additionalCutSceneAreaLB.Length && i < additionalCutSceneAreaRT.Length; i++)
		{
			if (playerPosition.x >= base.transform.position.x + additionalCutSceneAreaLB[i].x && playerPosition.x <= base.transform.position.x + additionalCutSceneAreaRT[i].x && playerPosition.y >= base.transform.position.y + additionalCutSceneAreaLB[i].y && playerPosition.y <= base.transform.position.y + additionalCutSceneAreaRT[i].y)
			{
				return true;
			}
		}
		return false;
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		// The centre is the midpoint of the two corners and the size is their difference. The main
		// area is drawn in red and the additional areas in blue.
		Vector3 center = base.transform.position + (Vector3)(cutSceneAreaLB + cutSceneAreaRT) * 0.5f;
		Vector3 size = cutSceneAreaRT - cutSceneAreaLB;
		Gizmos.DrawWireCube(center, size);
		for (int i = 0; i < additionalCutSceneAreaLB.Length; i++)
		{
			Gizmos.color = Color.blue;
			Vector3 center2 = base.transform.position + (Vector3)(additionalCutSceneAreaLB[i] + additionalCutSceneAreaRT[i]) * 0.5f;
			Vector3 size2 = additionalCutSceneAreaRT[i] - additionalCutSceneAreaLB[i];
			Gizmos.DrawWireCube(center2, size2);
		}
	}

	private void OnDestroy()
	{
		// Restores exactly what HookIsPlayingValue switched off. Without this, destroying the
		// object while the letterbox is on would leave the HUD hidden, pausing disallowed and
		// avatar input blocked.
		if (playingLetterBoxTurnedOn)
		{
			playingLetterBoxTurnedOn = false;
			UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(visible: true);
			UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(visible: true);
			UIManager.Instance.GetElement<UI_EmptyPanel>().Close();
			UIManager.Instance.GetElement<UI_EventLetterBox>().Close();
			UIManager.Instance.SetAllowPausePanelOpening(allowed: true);
			PlayerInputController.Instance.BlockAvatarInput = false;
			GameCamera.Instance.targetTracker.ResetTempTarget();
		}
	}

	[Header("Cut Scene Area")]
	public bool collideToPlay = true;

	public Vector2 cutSceneAreaLB = new Vector2(-20f, -2f);

	public Vector2 cutSceneAreaRT = new Vector2(20f, 2f);

	[Header("Additional Cut Scene Area")]
	public Vector2[] additionalCutSceneAreaLB = new Vector2[0];

	public Vector2[] additionalCutSceneAreaRT = new Vector2[0];

	/// <summary>
	/// Checked only when switchToPlay is true and this name is not blank.
	/// </summary>
	public string switchToPlayName = "";

	[Header("Play related switch")]
	public bool switchToPlay;

	[SyncVar]
	[Header("Cut Scene (Serverside)")]
	public string graphName = "";

	/// <summary>
	/// Server-side node being run; Update ticks it each frame while playing.
	/// </summary>
	private CutSceneNode currentNode;

	[Header("Cut Scene (Clientside)")]
	private CutSceneNode currentPlayingNodeInNonHost;

	private Coroutine currentPlayingNodeInNonHostCoroutine;

	[SyncVar(hook = "HookIsPlayingValue")]
	public bool isPlaying;

	/// <summary>
	/// Writes go through Mirror's generated setter with this SyncVar's dirty bit and hook, which is
	/// what syncs the flag and runs HookIsPlayingValue. Assigning isPlaying directly would bypass
	/// that.
	/// </summary>
	public bool NetworkisPlaying { get => isPlaying; set => GeneratedSyncVarSetter(value, ref isPlaying, 2uL, HookIsPlayingValue); }

	[SyncVar]
	[Header("Letterbox & Play state")]
	public string playSwitchName = "ScenarioCutScenePlayed_";

	private bool playingLetterBoxTurnedOn;

	private bool isPlayedWithoutSwitch;

	/// <summary>
	/// Throttles the server's start check to once every 0.25 seconds.
	/// </summary>
	private Timer playCheckTimer = new Timer(0.25f);

	public bool destroyAfterCutScene;

	/// <summary>
	/// Server only. While idle, each timer tick returns early if the scene has already played, then
	/// tests both triggers. While playing, it only advances the current node.
	/// </summary>
	private void Update()
	{
		if (!base.isServer)
		{
			return;
		}
		if (!isPlaying)
		{
			if (playCheckTimer.Update(Time.deltaTime))
			{
				bool flag = true;
				// Example: a blank playSwitchName lets the scene play once per instance, while a
				// named switch that is already true blocks it for every instance sharing that
				// switch.
				if (string.IsNullOrWhiteSpace(playSwitchName))
				{
					if (isPlayedWithoutSwitch)
					{
						flag = false;
					}
				}
				else
				{
					flag = !SwitchManager.GetSwitch(playSwitchName);
				}
				if (!flag)
				{
					return;
				}
				// Defaults to the observer's camera position. The area trigger replaces it with
				// the first spawner found inside, and that position is then sent to clients for
				// camera placement.
				Vector3 firstPosition = GameCamera.Instance.Observer.transform.position;
				bool startTriggered = false;
				if (switchToPlay && !string.IsNullOrWhiteSpace(switchToPlayName) && SwitchManager.GetSwitch(switchToPlayName))
				{
					startTriggered = true;
				}
				if (collideToPlay)
				{
					foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
					{
						if (IsPlayerInCutSceneArea(spawner.transform.position))
						{
							firstPosition = spawner.transform.position;
							startTriggered = true;
							break;
						}
					}
				}
				if (startTriggered)
				{
					PlayCutScene(firstPosition);
				}
			}
		}
		else
		{
			if (!currentNode)
			{
				return;
			}
			currentNode.UpdateEvent(Time.deltaTime);
		}
	}

	/// <summary>
	/// If the graph name does not resolve, playing ends at once. For each node it tells non-host
	/// clients to start the same node by guid, waits for the server's own DoMicroEvent and advances
	/// with MoveNext, then tells clients to stop theirs. Client nodes are therefore cut off at the
	/// server's pace, and the loop ends when MoveNext gives no node.
	/// </summary>
	private IEnumerator StartCutSceneCoroutineServer(string graphName)
	{
		CutSceneGraph val = SocialIDDatabase.FindCutSceneGraphByName(graphName);
		if (!val)
		{
			NetworkisPlaying = false;
			CurrentPlayingServerside = null;
			yield break;
		}
		currentNode = val.GetCutSceneBeginNode();
		while ((bool)currentNode)
		{
			RpcPlayCutSceneNodeNonHost(graphName, currentNode.instanceGuid);
			yield return currentNode.DoMicroEvent();
			currentNode = currentNode.MoveNext();
			RpcEndCurrentCutSceneNodeNonHost();
		}
		currentNode = null;
		yield return null;
		if (base.isServer)
		{
			NetworkisPlaying = false;
			CurrentPlayingServerside = null;
		}
		if (destroyAfterCutScene)
		{
			// Runs after isPlaying is cleared. OnDestroy still restores the UI if the letterbox is
			// on at that point.
			NetworkServer.Destroy(base.gameObject);
		}
	}

	[ClientRpc]
	private void RpcPlayCutSceneNodeNonHost(string graphName, string guid)
	{
		// A host is both server and client and already runs this node in the server coroutine, so
		// this check keeps it from running twice.
		if (!base.isServer)
		{
			CutSceneGraph val = SocialIDDatabase.FindCutSceneGraphByName(graphName);
			if ((bool)val)
			{
				CutSceneNode nodeByGuid = val.GetNodeByGuid(guid);
				if ((bool)nodeByGuid)
				{
					currentPlayingNodeInNonHost = nodeByGuid;
					currentPlayingNodeInNonHostCoroutine = StartCoroutine(nodeByGuid.DoMicroEvent());
				}
			}
		}
	}

	[ClientRpc]
	private void RpcEndCurrentCutSceneNodeNonHost()
	{
		// Stops the coroutine before ForceStopMicroEvent, so the node's own cleanup is not
		// followed by more coroutine steps.
		if (!base.isServer && (bool)currentPlayingNodeInNonHost)
		{
			if (currentPlayingNodeInNonHostCoroutine != null)
			{
				StopCoroutine(currentPlayingNodeInNonHostCoroutine);
				currentPlayingNodeInNonHostCoroutine = null;
			}
			currentPlayingNodeInNonHost.ForceStopMicroEvent();
			currentPlayingNodeInNonHost = null;
		}
	}

	/// <summary>
	/// Sends the actor's position to the server. The command does not require authority, so any
	/// client can trigger the scene without owning this object.
	/// </summary>
	public void PlayCutSceneAnyClient(GameObject actor)
	{
		CmdPlayCutSceneAnyClient(actor.transform.position);
	}

	[Command(requiresAuthority = false)]
	private void CmdPlayCutSceneAnyClient(Vector3 position)
	{
		PlayCutScene(position);
	}

	[Server]
	public void PlayCutScene(Vector3 firstPosition)
	{
		if (base.isServer)
		{
			if (string.IsNullOrWhiteSpace(playSwitchName))
			{
				isPlayedWithoutSwitch = true;
			}
			else
			{
				SwitchManager.SetSwitch(playSwitchName, value: true);
			}
			CurrentPlayingServerside = this;
			NetworkisPlaying = true;
			StartCoroutine(StartCutSceneCoroutineServer(graphName));
			RpcPlayCutScene(firstPosition);
		}
	}

	[ClientRpc]
	private void RpcPlayCutScene(Vector3 firstPosition)
	{
		if ((bool)GameCamera.Instance && (bool)GameCamera.Instance.Observer)
		{
			Vector3 val = firstPosition - GameCamera.Instance.Observer.transform.position;
			if (val.magnitude > 1.2f)
			{
				GameCamera.Instance.Observer.ReqSetPosition(firstPosition + Random.insideUnitSphere.normalized * 0.75f, true);
			}
		}
	}

	/// <summary>
	/// playingLetterBoxTurnedOn guards both branches, so a repeated true or false value does not
	/// open or close the UI twice. It also lets OnDestroy know whether cleanup is still owed.
	/// </summary>
	private void HookIsPlayingValue(bool oldValue, bool newValue)
	{
		if (newValue)
		{
			if (!playingLetterBoxTurnedOn)
			{
				playingLetterBoxTurnedOn = true;
				PlayerAvatar observer = GameCamera.Instance.Observer;
				// If the observer has a PlayerLocalDataStorage, that component's Stop is used;
				// otherwise the avatar itself is stopped.
				PlayerLocalDataStorage component = observer.GetComponent<PlayerLocalDataStorage>();
				if ((bool)component)
				{
					component.Stop();
				}
				else
				{
					observer.Stop();
				}
				UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(visible: false);
				UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(visible: false);
				UIManager.Instance.GetElement<UI_EmptyPanel>().Open();
				UIManager.Instance.GetElement<UI_EventLetterBox>().Open();
				UIManager.Instance.SetAllowPausePanelOpening(allowed: false);
				PlayerInputController.Instance.BlockAvatarInput = true;
			}
		}
		else if (playingLetterBoxTurnedOn)
		{
			playingLetterBoxTurnedOn = false;
			UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(visible: true);
			UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(visible: true);
			UIManager.Instance.GetElement<UI_EmptyPanel>().Close();
			UIManager.Instance.GetElement<UI_EventLetterBox>().Close();
			UIManager.Instance.SetAllowPausePanelOpening(allowed: true);
			PlayerInputController.Instance.BlockAvatarInput = false;
			GameCamera.Instance.targetTracker.ResetTempTarget();
		}
	}

	/// <summary>
	/// Has an effect only on the server while a node is running. The skip is forwarded to non-host
	/// clients, whose node copies would otherwise keep playing.
	/// </summary>
	public void SkipRequest()
	{
		if (base.isServer && (bool)currentNode)
		{
			currentNode.RequestSkip();
			RpcSkipRequestNonHost();
		}
	}

	[ClientRpc]
	private void RpcSkipRequestNonHost()
	{
		if (!base.isServer && (bool)currentPlayingNodeInNonHost)
		{
			currentPlayingNodeInNonHost.RequestSkip();
		}
	}

	/// <summary>
	/// Only the main area rectangle and the trigger settings are written. Blank names are left out,
	/// and Import then keeps the current values for them.
	/// </summary>
	public XElement Export()
	{
		XElement val = new XElement("networkCutScenePlayer");
		// Vector2ToString pairs with ParseToVector2 in Import.
		XElement cutSceneAreaLbElement = new XElement("cutSceneArea_lb", BratavexUtility.Vector2ToString(cutSceneAreaLB));
		val.Add(cutSceneAreaLbElement);
		XElement cutSceneAreaRtElement = new XElement("cutSceneArea_rt", BratavexUtility.Vector2ToString(cutSceneAreaRT));
		val.Add(cutSceneAreaRtElement);
		XElement collideToPlayElement = new XElement("collideToPlay", collideToPlay.ToString());
		val.Add(collideToPlayElement);
		if (!string.IsNullOrWhiteSpace(graphName))
		{
			XElement graphNameElement = new XElement("graphName", graphName);
			val.Add(graphNameElement);
		}
		if (!string.IsNullOrWhiteSpace(playSwitchName))
		{
			XElement playSwitchNameElement = new XElement("playSwitchName", playSwitchName);
			val.Add(playSwitchNameElement);
		}
		XElement switchToPlayElement = new XElement("switchToPlay", switchToPlay.ToString());
		val.Add(switchToPlayElement);
		if (!string.IsNullOrWhiteSpace(switchToPlayName))
		{
			XElement switchToPlayNameElement = new XElement("switchToPlayName", switchToPlayName);
			val.Add(switchToPlayNameElement);
		}
		return val;
	}

	/// <summary>
	/// Expects the parent of what Export returns, because it reads the networkCutScenePlayer child.
	/// A missing child element leaves its field unchanged. bool.Parse accepts the True and False
	/// that bool.ToString writes and throws on other text.
	/// </summary>
	public void Import(XElement element)
	{
		if (element == null)
		{
			return;
		}
		XElement val = element.Element("networkCutScenePlayer");
		XElement cutSceneAreaLbElement = val.Element("cutSceneArea_lb");
		if (cutSceneAreaLbElement != null)
		{
			cutSceneAreaLB = BratavexUtility.ParseToVector2(cutSceneAreaLbElement.Value);
		}
		XElement cutSceneAreaRtElement = val.Element("cutSceneArea_rt");
		if (cutSceneAreaRtElement != null)
		{
			cutSceneAreaRT = BratavexUtility.ParseToVector2(cutSceneAreaRtElement.Value);
		}
		XElement collideToPlayElement = val.Element("collideToPlay");
		if (collideToPlayElement != null)
		{
			collideToPlay = bool.Parse(collideToPlayElement.Value);
		}
		XElement graphNameElement = val.Element("graphName");
		if (graphNameElement != null)
		{
			graphName = graphNameElement.Value;
		}
		XElement playSwitchNameElement = val.Element("playSwitchName");
		if (playSwitchNameElement != null)
		{
			playSwitchName = playSwitchNameElement.Value;
		}
		XElement switchToPlayElement = val.Element("switchToPlay");
		if (switchToPlayElement != null)
		{
			switchToPlay = bool.Parse(switchToPlayElement.Value);
		}
		XElement switchToPlayNameElement = val.Element("switchToPlayName");
		if (switchToPlayNameElement != null)
		{
			switchToPlayName = switchToPlayNameElement.Value;
		}
	}
}
