/*
 * Ends the run for every connected player once all of them stand near this point, and only the
 * host can start it. MoveTo asks for confirmation and counts spawners within checkDistance against
 * the connection count. If everyone is present, it calls RpcEnd directly, or, when
 * allClientValidationSwitchKey is set, asks each client for that switch. Clients answer through
 * CmdResponseValidation, which fires RpcEnd once all connections have answered true. RpcEnd runs
 * on each client, records clear progress once per instance and triggers the local game over.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Mirror;
using UnityEngine;

public class DungeonStair_Chapter3End : NetworkBehaviour, IXml
{
	// Token: 0x06000335 RID: 821 RVA: 0x0000D6C4 File Offset: 0x0000B8C4
	public void MoveTo(GameObject actor)
	{
		PlayerAvatar playerAvatar;
		if (!actor.TryGetComponent(out playerAvatar))
		{
			return;
		}
		// On a client the player only gets a message, because the ending can be started only while
		// the server is active.
		if (!NetworkServer.active)
		{
			UIManager.Instance.GetElement<UI_SystemMessage>().Open(this.onlyCanUseHost.ToString(), 3f, false);
			return;
		}
		UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(this.touchText.ToString(), delegate()
		{
			// The expected headcount is the number of server connections, compared below with the
			// spawners found inside checkDistance.
			int count = NetworkServer.connections.Count;
			int num = 0;
			foreach (PlayerSpawner playerSpawner in PlayerSpawner.MultiplayerList)
			{
				// Spawners whose stored main quest progress is below 11 are flagged to return to
				// their own session on game over, whether they are near or not.
				if (playerSpawner.LocalDataStorage && playerSpawner.LocalDataStorage.mainQuestProgress < 11)
				{
					playerSpawner.gotoMySessionOnGameOver = true;
				}
				if ((this.transform.position - playerSpawner.transform.position).magnitude < this.checkDistance)
				{
					num++;
				}
			}
			if (num < count)
			{
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(this.waitOtherPlayer.ToString(), 3f, false);
				return;
			}
			// Clearing first means answers from an earlier attempt do not count toward this round.
			this.validationResults.Clear();
			if (string.IsNullOrWhiteSpace(this.allClientValidationSwitchKey))
			{
				this.RpcEnd();
				return;
			}
			this.RpcValidationAllClient(this.allClientValidationSwitchKey);
		}, null, false);
	}

	// Token: 0x06000339 RID: 825 RVA: 0x0000D8F2 File Offset: 0x0000BAF2
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(base.transform.position, this.checkDistance);
	}

	[ClientRpc]
	private void RpcValidationAllClient(string switchKey)
	{
		if (SwitchManager.GetSwitch(switchKey, false))
		{
			// Each client answers with its own observed avatar as the key.
			this.CmdResponseValidation(GameCamera.Instance.Observer, true);
			return;
		}
		this.CmdResponseValidation(GameCamera.Instance.Observer, false);
	}

	// Token: 0x0600033B RID: 827 RVA: 0x0000D964 File Offset: 0x0000BB64
	[Command(requiresAuthority = false)]
	private void CmdResponseValidation(PlayerAvatar player, bool isValid)
	{
		if (player)
		{
			// Results are keyed by avatar, so a repeated answer from one player overwrites its
			// entry instead of raising the count.
			this.validationResults[player] = isValid;
			// For example, with 3 connections RpcEnd waits for 3 distinct avatars, and if any of
			// them reported false, nothing happens until MoveTo starts a new round.
			if (this.validationResults.Count >= NetworkServer.connections.Count)
			{
				bool flag = true;
				foreach (KeyValuePair<PlayerAvatar, bool> result in this.validationResults)
				{
					if (!result.Value)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					this.RpcEnd();
				}
			}
			return;
		}
		Debug.LogError("Player is null");
	}

	// Token: 0x0600033D RID: 829 RVA: 0x0000D9B0 File Offset: 0x0000BBB0
	[ClientRpc]
	private void RpcEnd()
	{
		if (GameCamera.Instance && GameCamera.Instance.Observer)
		{
			foreach (MainQuestNodeEntity mainQuestNodeEntity in GameCamera.Instance.Observer.spawner.LocalDataStorage.GetCurrentMainQuestNode())
			{
				if (mainQuestNodeEntity.goToEachOtherSessionOnClear)
				{
					GameCamera.Instance.Observer.spawner.LocalDataStorage.NetworkgoToEachOtherSessionOnGameOver_Local = true;
				}
			}
			// The cleared flag keeps the save counter and destiny switch from being written twice
			// if RpcEnd arrives again on the same instance.
			if (!this.cleared)
			{
				if (!string.IsNullOrEmpty(this.clearCountBoolKey))
				{
					int clearCount = SaveManager.Current.GetInt(this.clearCountBoolKey, 0);
					SaveManager.Current.SetInt(this.clearCountBoolKey, clearCount + 1);
				}
				if (!string.IsNullOrEmpty(this.destinySwitchKey))
				{
					SwitchManager.SetDestinySwitch(this.destinySwitchKey, true, false);
				}
				this.cleared = true;
			}
			if (DungeonManager.Instance)
			{
				DungeonManager.Instance.NetworkvictoryType = this.victoryType;
			}
			GameCamera.Instance.Observer.spawner.ClientGameOver();
		}
	}

	public XElement Export()
	{
		XElement xelement = new XElement("dungeonStairChapter3End");
		xelement.Add(new XElement("clearCountBoolKey", this.clearCountBoolKey));
		xelement.Add(new XElement("destinySwitchKey", this.destinySwitchKey));
		// victoryType is written as its integer text, which Import parses back.
		xelement.Add(new XElement("victoryType", this.victoryType));
		return xelement;
	}

	public void Import(XElement element)
	{
		XElement xelement = element.Element("dungeonStairChapter3End");
		if (xelement != null)
		{
			XElement xelement2 = xelement.Element("clearCountBoolKey");
			if (xelement2 != null)
			{
				this.clearCountBoolKey = xelement2.Value;
			}
			XElement xelement3 = xelement.Element("destinySwitchKey");
			if (xelement3 != null)
			{
				this.destinySwitchKey = xelement3.Value;
			}
			XElement xelement4 = xelement.Element("victoryType");
			int victoryType;
			// A missing or non-integer value leaves victoryType unchanged, with 3 as the default.
			if(xelement4 != null && int.TryParse(xelement4.Value, out victoryType))
			{
				this.victoryType = victoryType;
			}
		}
	}

	private bool cleared;

	// Token: 0x040003A2 RID: 930
	public LocalizedString onlyCanUseHost = new LocalizedString("SystemMessage_OnlyCanUseHost");

	// Token: 0x040003A3 RID: 931
	public LocalizedString waitOtherPlayer = new LocalizedString("SystemMessage_WaitOtherPlayer");

	// Token: 0x040003A4 RID: 932
	public LocalizedString touchText = new LocalizedString("SystemMessage_TouchTheWall");

	public int victoryType = 3;

	/// <summary>
	/// This radius in world units is used both for the presence check and for the red gizmo.
	/// </summary>
	public float checkDistance = 4f;

	public string clearCountBoolKey = "Chapter3ClearCount";

	public string destinySwitchKey = "";

	public string allClientValidationSwitchKey = "";

	private Dictionary<PlayerAvatar, bool> validationResults = new Dictionary<PlayerAvatar, bool>();
}
