/*
 * Runs a networked shop where players pay gold for experience pickups, with a cap on purchases per
 * player. On server start, a roll seeded by RandomID decides whether the shop stays; if it does
 * not, the next server Update sends an RPC that hides it on all clients. An interaction opens a
 * local yes/no box, checks the player's level and money, then calls ServerCreateExp directly on a
 * host or through a command from a client. The server repeats the checks, records the remaining
 * uses in the synced players dictionary, charges the gold and spawns pickups aimed at the buyer.
 * Every client reacts to changes in that dictionary by playing the coin sound and swapping the
 * pool sprite.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;

public partial class ExpShop : NetworkBehaviour, IRandomID {
	public GameObject shopObject;
	public Interactable interactable;

	public SpriteRenderer expPoolRenderer;
	/// <summary>
	/// Indexed by the total number of uses bought across all players; any count past the end is
	/// clamped to the last sprite.
	/// </summary>
	public Sprite[] expPoolSprites = new Sprite[13];

	public LocalizedString notEnoughMoneyText = new LocalizedString("SystemMessage_NotEnoughMoney");
	public LocalizedString maxLevelText = new LocalizedString("SystemMessage_MaxLevel_ExpShop");
	public LocalizedString buyMessgeBoxText = new LocalizedString("");

	[Header("shop Info")]
	public int expPrice = 200;
	public int expAmount = 100;
	/// <summary>
	/// Fraction of the gap between the current and previous level thresholds, used in place of
	/// expAmount when useRatioExpAmount is set.
	/// </summary>
	public float expAmountRatio = 0.2f;
	public bool useRatioExpAmount;
	/// <summary>
	/// Purchases allowed per player; the players dictionary stores how many of these are left.
	/// </summary>
	public int shopUseCount = 3;

	[Header("Random")]
	public float appearRate = 0.3f;
	public StudioEventEmitter coinInSound;
	public int RandomID { get; private set; }

	/// <summary>
	/// Maps each buyer to their remaining purchases; only the server writes it, and its callback
	/// drives the sound and sprite on clients.
	/// </summary>
	private readonly SyncDictionary<PlayerAvatar, int> players = new SyncDictionary<PlayerAvatar, int>();

	public void SetRandomID(int id) {
		RandomID = id;
	}

	public override void OnStartServer() {
		base.OnStartServer();
		// Seeding with RandomID gives the same result for the same ID; e.g. with appearRate 0.3, a
		// roll of 0.5 hides the shop.
		if (new System.Random(RandomID).NextDouble() > appearRate) {
			// The hide RPC is sent from the next server Update instead of here, and the flag is
			// cleared there so it goes out once.
			sendInactivate = true;
			return;
		}
	}

	private bool sendInactivate;

	[ClientRpc]
	public void RpcShopInactivate() {
		shopObject.SetActive(false);
		interactable.enabled = false;
	}

	private void Awake() {
		// Both handlers are removed again in OnDestroy.
		interactable.OnInteraction += HandleIneraction;
		players.Callback += Players_Callback;
	}

	private void Update() {
		if (base.isServer) {
			if (sendInactivate) {
				RpcShopInactivate();
				sendInactivate = false;
			}
		}
	}

	protected void OnDestroy() {
		interactable.OnInteraction -= HandleIneraction;
		players.Callback -= Players_Callback;
	}

	/// <summary>
	/// players callback (every client): a purchase rings the coins, and the pool sprite drains one
	/// step for each use bought by any player.
	/// </summary>
	private void Players_Callback(SyncIDictionary<PlayerAvatar, int>.Operation op, PlayerAvatar player, int remaining) {
		if (op != SyncIDictionary<PlayerAvatar, int>.Operation.OP_ADD && op != SyncIDictionary<PlayerAvatar, int>.Operation.OP_SET) {
			return;
		}

		CreatedFx();

		// E.g. shopUseCount 3 and two buyers with 1 and 3 left gives used = 2 + 0 = 2, so sprite
		// index 2.
		int used = 0;
		foreach (var pair in players) {
			used += shopUseCount - pair.Value;
		}
		if (expPoolRenderer && expPoolSprites.Length > 0) {
			expPoolRenderer.sprite = expPoolSprites[Mathf.Clamp(used, 0, expPoolSprites.Length - 1)];
		}
	}

	private void HandleIneraction(GameObject obj) {
		if (obj.TryGetComponent(out PlayerAvatar player)) {
			UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(
				Loc.Convert(buyMessgeBoxText.ToString(), new Loc.KeywordValue("GOLD", expPrice.ToString()),
					new Loc.KeywordValue("EXP", useRatioExpAmount ? $"{expAmountRatio * 100}%" : expAmount.ToString())), () => {
						// The server repeats these checks in ServerCreateExp, so here they only
						// choose which message to show.
						if (player.GetComponent<LevelController>().currentLevel >= LevelController.ExpTableByLevel.Length) {
							UIManager.Instance.GetElement<UI_SystemMessage>().Open(maxLevelText.ToString());
						} else if (player.Money < expPrice) {
							UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughMoneyText.ToString());
						} else {
							if (base.isServer) {
								ServerCreateExp(player);
							} else {
								// The command does not require authority, so any client can
								// request a purchase for the avatar it passes.
								CmdCreateExp(player);
							}
						}
					});
		}
	}

	[Command(requiresAuthority = false)]
	private void CmdCreateExp(PlayerAvatar player) {
		ServerCreateExp(player);
	}

	[Server]
	private void ServerCreateExp(PlayerAvatar player) {
		if (player == null) {
			return;
		}

		LevelController playerLevelController = player.GetComponent<LevelController>();
		if (playerLevelController == null || playerLevelController.currentLevel >= LevelController.ExpTableByLevel.Length) {
			return;
		}

		if (player.Money < expPrice) {
			return;
		}

		// A first purchase adds the player with shopUseCount - 1 left, and later ones decrement;
		// at zero the purchase is refused before any money is taken.
		if (players.ContainsKey(player)) {
			if (players[player] == 0) {
				Debug.Log($"ExpShop {player} 경험치 구매 횟수 초과", gameObject);
				return;
			}

			players[player] -= 1;
		} else {
			players.Add(player, shopUseCount - 1);
		}

		player.SubMoney(expPrice);
		var expPrefab = Resources.Load<GameObject>("Exp");
		var expMinPrefab = Resources.Load<GameObject>("ExpMini");

		int currentExpAmount = expAmount;
		if (useRatioExpAmount) {
			LevelController levelController = player.GetComponent<LevelController>();
			// E.g. thresholds 1000 at the previous level and 1500 at the current one with ratio
			// 0.2 give (1500 - 1000) * 0.2 = 100; the lower index needs currentLevel of at least
			// 1.
			currentExpAmount =
				(int)((LevelController.ExpTableByLevel[levelController.currentLevel] - LevelController.ExpTableByLevel[levelController.currentLevel - 1]) *
					expAmountRatio);
		}

		// Splits the amount into pickups of 100; e.g. 250 gives 100, 100 and 50, and the last one
		// uses the ExpMini prefab; an amount of zero or less spawns nothing.
		for (int i = 0; i < currentExpAmount; i += 100) {
			int remain = currentExpAmount - i;
			var amount = remain >= 100 ? 100 : remain;
			var selectPrefab = amount < 100 ? expMinPrefab : expPrefab;

			// The normalized direction puts each pickup on a unit ring around the shop, raised by
			// 0.125, and the same direction drives its launch force.
			Vector2 random = UnityEngine.Random.insideUnitCircle.normalized;

			GameObject expGo = Instantiate(selectPrefab, transform.position + (Vector3)random * 1 + new Vector3(0, 0.125f), Quaternion.identity);
			var exp = expGo.GetComponent<Exp>();
			exp.ignoreAdjustment = true;
			exp.target = player;
			exp.amount = amount;
			// Spawned with the buyer's connection as owner, and with target and amount already set
			// before the spawn.
			NetworkServer.Spawn(expGo, player.gameObject);
			exp.AddPhysicalForce(random * UnityEngine.Random.Range(3.4f, 5f), UnityEngine.Random.Range(6f, 11f));
		}
	}

	private void CreatedFx() {
		if (coinInSound) {
			coinInSound.Play();
		}
	}
}
