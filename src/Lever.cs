/*
 * A networked lever that flips a synced on/off state on the server and pushes that state to every
 * IPower component found at fixed offsets around it. Interactable events go to the server, either
 * directly on the host or through a command from a client. On the server, the key and toggle rules
 * are checked before Toggle runs, and Toggle sends its effects to clients through an RPC. The
 * synced isTurnOn also drives the animator's state machine, and Export and Import carry the
 * lever's setup to and from XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Lever : NetworkAreaProp, IXml
{
    [Header("Lock")]
    public bool isLocked;

    /// <summary>
    /// Item the interacting avatar's inventory must hold when isLocked is set; checked with HasItem
    /// on the server.
    /// </summary>
    public ItemEntity key;

    [Header("Repeat")]
    public bool isToggleable = true;

    [Header("SendPower")]
    public Vector2[] powerSendPosition = new[] { new Vector2(1, 0) };

    [Header("Set Switch")]
    public string[] switchNames = new string[] { };

    [SyncVar]
    public bool isTurnOn;

    public GameObject pullFxPrefab;
    public StudioEventEmitter pullSoundEvent;

    public TopdownActorRenderingMetadata topdownActor;

    public Animator2D_Basic animator;

    public Interactable interactable;

    private void OnDrawGizmos()
    {
        // 전력을 보내는 위치 표시
        Gizmos.color = Color.yellow;
        // Draws the same points Toggle probes, so the editor shows where power will land.
        foreach (var position in powerSendPosition)
        {
            Gizmos.DrawLine(transform.position, transform.position + (Vector3)position);
            Gizmos.DrawWireSphere(transform.position + (Vector3)position, 0.33f);
        }
    }

    private void Awake()
    {
        // Paired with the removal in OnDestroy so a destroyed lever stops receiving interaction
        // callbacks.
        interactable.OnInteraction += HandleInteraction;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        interactable.OnInteraction -= HandleInteraction;
    }

    protected override void Start()
    {
        base.Start();

        if (animator)
        {
            // The lambdas read isTurnOn each time they are checked, so a synced change plays the
            // pull animation on clients too. The cycle is IDLE, GORIGHT, RIGHT, GOIDLE and back,
            // with the two moving states passing on under an always-true criterion.
            var fsmTransitions = new List<FSMTransitionMetadata>()
            {
                new FSMTransitionMetadata("IDLE", "GORIGHT", new FSMTransitionCriteria(() => isTurnOn), false),
                new FSMTransitionMetadata("GORIGHT", "RIGHT", new FSMTransitionCriteria(() => true), true),
                new FSMTransitionMetadata("RIGHT", "GOIDLE", new FSMTransitionCriteria(() => !isTurnOn), false),
                new FSMTransitionMetadata("GOIDLE", "IDLE", new FSMTransitionCriteria(() => true), true),
            };

            animator.SetTransition(fsmTransitions);
        }
    }

    private void HandleInteraction(GameObject actor)
    {

        UnitAvatar avatar = actor.GetComponent<UnitAvatar>();
        // The host runs the logic directly; a pure client forwards the avatar to the server
        // through the command.
        if (isServer)
        {
            ServerHandleInteraction(avatar);
        }
        else
        {
            CmdHandleIntraction(avatar);
        }
    }

    /// <summary>
    /// requiresAuthority is off so any client may send it, not only the lever's owner.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdHandleIntraction(UnitAvatar actor)
    {
        ServerHandleInteraction(actor);
    }

    [Server]
    private void ServerHandleInteraction(UnitAvatar actor)
    {
        // A locked lever stays put unless the actor's inventory holds the key item; a missing
        // UnitAvatar also blocks it.
        if (isLocked)
        {
            UnitAvatar playerAvatar = actor.GetComponent<UnitAvatar>();
            if (playerAvatar == null || !playerAvatar.Inventory.HasItem(key, out _, out _, out _)) return;
        }

        Toggle();
    }

    public XElement Export()
    {
        // <lever>
        //     <powerPositionCount>3</powerPositionCount>
        //     <powerPosition0>1.5, 0</powerPosition0>
        //     <powerPosition1>0, 1.5</powerPosition1>
        //     <powerPosition2>-1.5, 0</powerPosition2>
        //     <switchNameCount>1</switchNameCount>
        //     <switchName0>Hi</switchName0>
        //     <isLocked>True</isLocked>
        //     <isToggleable>True</isToggleable>
        //     <key>1</key>
        // </lever>
        XElement element = new XElement("lever");

        // Each count is written before its indexed entries so Import knows how many powerPositionN
        // and switchNameN children to read.
        XElement powerPositionCountElement = new XElement("powerPositionCount", powerSendPosition.Length);
        element.Add(powerPositionCountElement);
        for (int i = 0; i < powerSendPosition.Length; i++)
        {
            XElement powerPositionElement = new XElement("powerPosition" + i);
            powerPositionElement.Add(BratavexUtility.Vector2ToString(powerSendPosition[i]) ?? "");
            element.Add(powerPositionElement);
        }

        var switchNameCountElement = new XElement("switchNameCount", switchNames.Length);
        element.Add(switchNameCountElement);

        for (int i = 0; i < switchNames.Length; i++)
        {
            XElement switchNameElement = new XElement("switchName" + i);
            switchNameElement.Add(switchNames[i]);
            element.Add(switchNameElement);
        }

        XElement islockedElement = new XElement("isLocked");
        islockedElement.Add(isLocked.ToString());
        element.Add(islockedElement);

        XElement isToggleableElement = new XElement("isToggleable");
        isToggleableElement.Add(isToggleable.ToString());
        element.Add(isToggleableElement);

        // The key is stored by id and only when one is assigned; Import looks it up again in
        // ItemDatabase.
        if (key)
        {
            XElement keyElement = new XElement("key");
            keyElement.Add(key.id);
            element.Add(keyElement);
        }

        return element;
    }

    public void Import(XElement element)
    {
        // <lever>
        //     <powerPositionCount>3</powerPositionCount>
        //     <powerPosition0>1.5, 0</powerPosition0>
        //     <powerPosition1>0, 1.5</powerPosition1>
        //     <powerPosition2>-1.5, 0</powerPosition2>
        //     <switchNameCount>1</switchNameCount>
        //     <switchName0>Hi</switchName0>
        //     <isLocked>True</isLocked>
        //     <isToggleable>True</isToggleable>
        //     <key>1</key>
        // </lever>

        XElement leverElement = element.Element("lever");

        // Values come from the lever child of the passed element; a malformed number makes
        // int.Parse throw.
        XElement powerPositionCountElement = leverElement.Element("powerPositionCount");
        int powerPositionCount = 0;
        if (powerPositionCountElement is not null)
        {
            powerPositionCount = int.Parse(powerPositionCountElement.Value);
        }

        // With a positive count, entries powerPosition0 to N-1 fill a new array and any missing
        // entry stays (0, 0). Otherwise a single unindexed powerPosition is accepted, and with
        // neither the array ends up empty so no power is sent.
        if (powerPositionCount > 0)
        {
            powerSendPosition = new Vector2[powerPositionCount];
            for (int i = 0; i < powerPositionCount; i++)
            {
                XElement powerElement = leverElement.Element("powerPosition" + i);
                if (powerElement is not null)
                {
                    powerSendPosition[i] = BratavexUtility.ParseToVector2(powerElement.Value);
                }
            }
        }
        else
        {
            XElement powerElement = leverElement.Element("powerPosition");
            if (powerElement is not null)
            {
                powerSendPosition = new Vector2[] { BratavexUtility.ParseToVector2(powerElement.Value) };
            }
            else
            {
                powerSendPosition = new Vector2[] { };
            }
        }

        XElement switchNameCountElement = leverElement.Element("switchNameCount");

        int switchNameCount = 0;
        if (switchNameCountElement is not null)
        {
            switchNameCount = int.Parse(switchNameCountElement.Value);
        }

        // A missing count gives an empty array; a missing switchNameN leaves that slot null.
        switchNames = new string[switchNameCount];

        for (int i = 0; i < switchNames.Length; i++)
        {
            XElement switchnameElement = leverElement.Element("switchName" + i);
            if (switchnameElement is not null)
                switchNames[i] = switchnameElement.Value;
        }

        // Absent flags leave the current field values unchanged.
        XElement isLockedElement = leverElement.Element("isLocked");
        if (isLockedElement is not null)
            isLocked = Boolean.Parse(isLockedElement.Value);

        XElement isToggleableElement = leverElement.Element("isToggleable");
        if (isToggleableElement is not null)
            isToggleable = Boolean.Parse(isToggleableElement.Value);

        XElement keyElement = leverElement.Element("key");
        if (keyElement is not null)
        {
            key = ItemDatabase.FindItemById(Int32.Parse(keyElement.Value));
        }
    }

    [Server]
    private void Toggle()
    {
        // A non-toggleable lever that is already on ignores further pulls; from off it still
        // switches on.
        if (isToggleable == false && isTurnOn) return;
        isTurnOn = !isTurnOn;

        // send power to all objects at the power send positions
        foreach (var position in powerSendPosition)
        {
            // Example: a lever at (3, 2) with offset (1, 0) probes (4, 2), and every IPower on
            // each collider there receives the new state.
            var colliders = Physics2D.OverlapPointAll((Vector2)transform.position + position);
            foreach (var col in colliders)
            {
                if (col.transform.TryGetComponent(out IPower power))
                {
                    power.SetPowerByLever(isTurnOn);
                }
            }
        }

        // Effects go out only after the state change and the power pushes.
        RpcToggle();
    }

    [ClientRpc]
    private void RpcToggle()
    {

        // Runs on clients: a pooled effect spawns at the lever and is raised to the actor's center
        // height.
        if (pullFxPrefab)
        {
            var spriteFx = SpriteFx.Pool.Spawn(pullFxPrefab, transform.position);
            spriteFx.SetBodyYPos(topdownActor.CenterYPos);
        }

        if (pullSoundEvent)
        {
            pullSoundEvent.Play();
        }
    }
}
