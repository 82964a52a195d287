/*
 * Keeps a client-side wings object following the avatar while the effect is enabled and swaps
 * between ice and flame prefabs when the FROSTRELICFLAME stat changes. The object is created in
 * Start, parked at x -999 whenever no avatar is attached, moved at once on teleports by
 * HandleTeleport, and destroyed along with this component.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_IceWings : Charm_StatusInstance
{
    [Header("Ice Wings")]
    public CharacterBuff frostbiteDebuffPrefab;

    public GameObject wingsPrefab;
    public GameObject wingsPrefab_Flame;
    private GameObject wingsObject;
    private Transform wingsBody;
    /// <summary>
    /// Starts false to match the ice prefab made in Start, so an avatar with the stat already
    /// positive causes one swap on its first attached frame.
    /// </summary>
    private bool isFameRelic;

    /// <summary>
    /// Height of the wings above the avatar, lowered by 0.125 when the weapon's shoulder is in
    /// front.
    /// </summary>
    public float localPosition = 0.375f;

    private Vector3 targetPos = Vector2.zero;
    private UnitAvatar attached;
    private WeaponControllerSimple weapon;

    private void Start()
    {
        this.wingsObject = Instantiate(wingsPrefab, new Vector3(-999f, 0f), Quaternion.identity);
        if(wingsObject)
        {
            wingsBody = wingsObject.transform.GetChild(0);
        }
    }

    private void OnDestroy()
    {
        if (this.wingsObject)
        {
            Destroy(this.wingsObject);
            this.wingsObject = null;
        }
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        // Added on connect and removed in OnDisconnected, so teleports are followed for the whole
        // connection, not only while the effect is enabled.
        NetworkAvatar.OnSetPositionServerside += HandleTeleport;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();
        NetworkAvatar.OnSetPositionServerside -= HandleTeleport;
    }
    private void HandleTeleport(Vector3 position, bool teleport)
    {
        if (teleport && this.wingsObject && this.attached)
        {
            wingsObject.transform.position = targetPos = position + Vector3.up * localPosition;
        }
    }

    protected override void Update_Client()
    {
        base.Update_Client();
        var avatar = NetworkAvatar;

        // A disabled effect counts as no avatar, which detaches and parks the wings below.
        if(!IsEffectEnabled)
        {
            avatar = null;
        }

        // Runs only when the attachment changes, snapping the wings so they don't glide in from
        // the parked spot.
        if (this.attached != avatar && this.wingsObject)
        {
            this.attached = avatar;
            if(avatar)
            {
                weapon = avatar.GetComponent<WeaponControllerSimple>();
                wingsObject.transform.position = targetPos = avatar.transform.position + Vector3.up * localPosition;
            }
            else
            {
                weapon = null;
                wingsObject.transform.position = new Vector3(-999f, 0f); //避免其子物件的初始化动画被Destroy方法硬生生地截断，WingsObject我们用位置将其移远 删除WingsBody点 初始化
            }
        }

        if(weapon)
        {
            if(!weapon.shoulder.IsFront)
            {
                this.targetPos = this.attached.transform.position + Vector3.up * this.localPosition;
            }
            else
            {
                this.targetPos = this.attached.transform.position + Vector3.up * (this.localPosition - 0.125f);
            }
        }

        //------
        // Client-side
        //------
        if(this.wingsObject && this.attached)
        {
            Vector3 diff = targetPos - wingsObject.transform.position;
            // Covers 50 × deltaTime of the gap per frame, about 83% at 60 fps, so the wings nearly
            // snap.
            wingsObject.transform.position += diff * 50f * Time.deltaTime;
            wingsBody.localPosition = new Vector3(0f, attached.TopdownActor.YPos);




            bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            // The swap happens only while attached; the new object is placed at targetPos.
            if(this.isFameRelic != isFameRelic)
            {
                this.isFameRelic = isFameRelic; 
                if (this.wingsObject)
                {
                    Destroy(this.wingsObject);
                    this.wingsObject = null;
                }
                    
                if (isFameRelic)
                {
                    this.wingsObject = Instantiate(wingsPrefab_Flame, targetPos, Quaternion.identity);
                    if (wingsObject)
                    {
                        wingsBody = wingsObject.transform.GetChild(0);
                    }
                }
                else
                {
                    this.wingsObject = Instantiate(wingsPrefab, targetPos, Quaternion.identity);
                    if (wingsObject)
                    {
                        wingsBody = wingsObject.transform.GetChild(0);
                    }
                }
            }
        }
    }


}
