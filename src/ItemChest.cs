/*
 * Networked treasure chest whose contents live in a grid inventory. Interaction on any peer ends
 * on the server, which generates contents once and then has the interacting player's client open
 * the inventory viewer: directly on a host, or via a command and a targeted RPC from a client.
 * Once generated contents are emptied, the server sets the synced isOpened flag, which drives the
 * animator's IDLE to OPENED transition and blocks further interaction, while an RPC plays the lid
 * effects on every client. Only lockedKeyID is saved and loaded as XML.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemChest : NetworkAreaProp, IRandomID, IXml
{
    public GridInventory inventory = null;
    public Interactable interactable;
    public Animator2D_Basic animator;
    public GameObject itemIcon;

    [Header("Item")]
    public bool containsCharm = true;
    public bool containsStoneTablet = true;

    private bool isItemGenerated = false;

    [Header("Locked Key")]
    public string lockedKeyID = "";
    
    public LocalizedString lockedText = new LocalizedString("SystemMessage_Locked"); 

    [SyncVar]
    public bool isOpened = false;

    [Header("Fx")]
    public Transform fxPosition;
    public GameObject treasureBoxOpenFxPrefab;

    public int RandomID { get; private set; }

    private void Awake()
    {
        interactable.OnInteraction += OpenChest;
        interactable.CheckInteractable += CanInteract;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        interactable.OnInteraction -= OpenChest;
        interactable.CheckInteractable -= CanInteract;
    }

    protected override void Start()
    {
        base.Start();

        // The animator polls isOpened, so clients switch to the opened state when the synced value
        // arrives.
        var fsmTransition = new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "OPENED", new FSMTransitionCriteria(() => isOpened), false),  
        };

        animator.SetTransition(fsmTransition);      
    }

    /// <summary>
    /// Runs on the server only; clients learn of the change through the SyncVar and RpcHideLid.
    /// </summary>
    [ServerCallback]
    private void Update()
    {
        if (!isItemGenerated)
            return;

        if (isOpened) 
            return;

        if (!inventory) 
            return;

        //인벤토리가 비어 있으면 보물상자 열리게 하기.
        if (inventory.IsEmpty())
        {
            isOpened = true;
            RpcHideLid();
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
    }
    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    #region Chest

    [ClientRpc]
    void RpcHideLid()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, 0.125f * Vector2.right, 0.15f, 1f);
        itemIcon.SetActive(false);

        if (treasureBoxOpenFxPrefab != null)
        {
            SpriteFx.Pool.Spawn(treasureBoxOpenFxPrefab, fxPosition.position);
        }
    }

    private bool CanInteract()
    {
        return !isOpened;
    }

    private void OpenChest(GameObject actor)
    {
        var avatar = actor.GetComponent<UnitAvatar>();

        if (!avatar)
            return;

        CreateItemAndOpen(avatar);
    }

    void CreateItemAndOpen(UnitAvatar avatar)
    {
        if (isServer)
        {
            if (!isItemGenerated)
            {
                LocalCreateItem(avatar);
            }

            LocalOpenChest(avatar);
        }
        else
        {
            CmdCreateItem(avatar);
        }
    }

    /// <summary>
    /// requiresAuthority is false because any player, not an owner of the chest, may open it.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdCreateItem(UnitAvatar avatar)
    {
        if (!isItemGenerated)
        {
            LocalCreateItem(avatar);
        }

        // Targets the avatar's own connection so only the player who interacted sees the viewer.
        TargetOpenChest(avatar.connectionToClient, avatar);
    }

    [Server]
    private void LocalCreateItem(UnitAvatar avatar)
    {
    }

    [TargetRpc]
    void TargetOpenChest(NetworkConnectionToClient conn, UnitAvatar actor)
    {
        LocalOpenChest(actor);
    }

    void LocalOpenChest(UnitAvatar actor)
    {
        UIManager.Instance.GetElement<UI_InventoryViewer>().Open(this, actor);   
    }

    #endregion


    /// <summary>
    /// x and y address a grid cell and q is the amount removed. Clients forward the request so the
    /// change is made on the server's inventory.
    /// </summary>
    public void RequestDecreaseItem(sbyte x, sbyte y, sbyte q)
    {
        if (isServer)
        {
            inventory.DecreaseItemQuantity(x, y, q);
        }
        else
        {
            CmdRequestDecreaseItem(x, y, q);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdRequestDecreaseItem(sbyte x, sbyte y, sbyte q)
    {
        inventory.DecreaseItemQuantity(x, y, q);
    }

    /// <summary>
    /// Writes an itemChest element whose lockedKeyID child holds the key; the local named itemCount
    /// actually holds that key element.
    /// </summary>
    public System.Xml.Linq.XElement Export()
    {
        var element = new System.Xml.Linq.XElement("itemChest");

        var itemCount = new System.Xml.Linq.XElement("lockedKeyID");
        itemCount.Add(lockedKeyID);
        element.Add(itemCount);

        return element;
    }

    public void Import(System.Xml.Linq.XElement element)
    {
        if (element == null) return;
        // The itemChest element is looked up as a child, so callers pass the parent that contains
        // Export's output, not that output itself. A missing lockedKeyID resets the key to empty.
        var targetElement = element.Element("itemChest");
        if (targetElement == null) return;

        var targetElement_itemCount = targetElement.Element("lockedKeyID");
        if (targetElement_itemCount != null)
        {
            lockedKeyID = targetElement_itemCount.Value;
        }
        else
        {
            lockedKeyID = "";
        }
    }
}
