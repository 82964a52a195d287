/*
 * Opens a linked gate when a player interacts, as long as the gate is closed and the local
 * observer isn't in battle. The request goes to the server, which opens the gate only if no switch
 * key is set or that switch is on. Otherwise it sends a locked message to the requesting player
 * alone.
 */
using Mirror;
using UnityEngine;

public class JailDoor : NetworkBehaviour
{
    public GoatGate gate;
    public Interactable interactable;
    public string switchKey = "";
    public LocalizedString closedMessage = new LocalizedString("SystemMessage_Locked");

    Timer reopenWaitTimer = new Timer(0.5f);
    bool requestedOpen;

    void Awake()
    {
        interactable.OnInteraction += Open;
        interactable.CheckInteractable += CanInteract;
    }
    void OnDestroy()
    {
        interactable.OnInteraction -= Open;
        interactable.CheckInteractable -= CanInteract;
    }
    bool CanInteract()
    {
        bool canInteract = true;
        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            // An isInBattle above zero blocks interaction; without a camera or observer only the
            // gate state counts.
            canInteract = GameCamera.Instance.Observer.isInBattle <= 0;
        }
        return gate && !gate.isOpened && canInteract;
    }
    void Update()
    {
        if (requestedOpen)
        {
            if(reopenWaitTimer.Update(Time.deltaTime))
                requestedOpen = false;
        }
    }
    void Open(GameObject actor)
    {
        // Further interactions are dropped until Update has let reopenWaitTimer run for 0.5
        // seconds.
        if (requestedOpen)
            return;

        requestedOpen = true;

        PlayerAvatar player = actor.GetComponent<PlayerAvatar>();
        CmdOpen(player);
    }
    [Command(requiresAuthority = false)]
    void CmdOpen(PlayerAvatar player)
    {
        if(gate)
        {
            if (string.IsNullOrEmpty(switchKey) || SwitchManager.GetSwitch(switchKey, false))      //스위치 설정이 없거나, 스위치가 켜져있을경우
            {
                gate.Open();
            }
            else
            {
                // The message needs a player with a live connection, so an actor without
                // PlayerAvatar gets no reply.
                if (player && player.connectionToClient is not null)
                    TargetClosedMessage(player.connectionToClient);
            }
        }
    }

    [TargetRpc]
    void TargetClosedMessage(NetworkConnectionToClient conn)
    {
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(closedMessage.ToString(), 2.5f, false);
    }
}
