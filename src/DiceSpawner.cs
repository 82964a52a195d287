/*
 * Hands out dice once per player. On the server an interaction runs ServerCreateDice directly; on
 * a client it goes through CmdCreateDice, and the server answers with the spawn effect on the
 * requesting client. The synced players list records who has received dice, and its callback turns
 * the interactable off on clients whose local player is listed.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public partial class DiceSpawner : NetworkAreaProp
{
    public Interactable interactable;
    public SpriteRenderer diceRenderer;
    
    [Header("Create Dice")]
    public GameObject diceFxPrefab;
    public StudioEventEmitter diceSound;

    private readonly SyncList<PlayerAvatar> players = new SyncList<PlayerAvatar>();
    
    public int diceAmount = 2;

    private void Awake()
    {
        // Both subscriptions made here are removed again in OnDestroy.
        interactable.OnInteraction += HandleIneraction;
        players
            .Callback += Players_Callback;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        interactable.OnInteraction -= HandleIneraction;
        players
            .Callback -= Players_Callback;
    }

    /// <summary>
    /// players callback: once the local player has had their dice the spawner stops offering
    /// itself to them, as the server would refuse a second time.
    /// </summary>
    private void Players_Callback(SyncList<PlayerAvatar>.Operation op, int index, PlayerAvatar oldItem, PlayerAvatar newItem)
    {
        bool received = false;
        foreach (PlayerAvatar player in players)
        {
            if (player && player.isLocalPlayer)
                received = true;
        }
        interactable.enabled = !received;
    }

    private void HandleIneraction(GameObject obj)
    {
        if (obj.TryGetComponent(out PlayerAvatar player))
        {
            if (isServer)
            {
                ServerCreateDice(player);
                // On a host the server is also a client, so the effect plays here directly; the
                // client path gets it back through TargetHandleDiceCreated.
                ClientDiceCreatedFx();
            }
            else
                CmdCreateDice(player);
        }
    }

    /// <summary>
    /// requiresAuthority = false lets a client without authority over the spawner call this.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdCreateDice(PlayerAvatar player)
    {
        ServerCreateDice(player);
        //모두에게 보여줌.
        
        // 요청보낸 사람에게
        TargetHandleDiceCreated(player.connectionToClient);
    }

    [Server]
    private void ServerCreateDice(PlayerAvatar player)
    {
        // 받는사람이 destroy하면 사라지니까 이 체크로 전체에 한번만 주게됨.
        if (players.Contains(player))
        {
            Debug.Log($"DiceSpawner : {player}는 이미 주사위를 획득한 플레이어임",gameObject);
            return;
        }
        
        // Added before spawning, so a repeated request for the same player hits the Contains check
        // above.
        players.Add(player);

        GameObject prefab = Resources.Load<GameObject>("Dice");
        for (int i = 0; i < diceAmount; i++)
        {
            // Each dice starts within 2 units of the spawner with a sideways impulse of up to 5.4
            // and an upward one of 6 to 11. Spawning with the player's object gives that player
            // authority, which Dice uses to pick its alpha.
            GameObject item = Instantiate(prefab, transform.position + (Vector3)Random.insideUnitCircle * 2, Quaternion.identity);
            Dice dice = item.GetComponent<Dice>();

            dice.target = player;
            dice.amount = 1;
            
            dice.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));
            NetworkServer.Spawn(item, player.gameObject);
        }

        NetworkisMapElementUsed = true;
    }

    [TargetRpc]
    private void TargetHandleDiceCreated(NetworkConnectionToClient conn)
    {
        //받는사람이 fx
        ClientDiceCreatedFx();
    }

    [Client]
    private void ClientDiceCreatedFx()
    {
        if (diceFxPrefab)
        {
            SpriteFx.Pool.Spawn(diceFxPrefab, diceRenderer.transform.position);
        }

        if (diceSound)
        {
            diceSound.Play();    
        }
    }
}
