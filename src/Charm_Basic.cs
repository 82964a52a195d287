/*
 * Base network component for charms. The server attaches a charm to an avatar with Connect.
 * RefreshCharm then reads the charm's inventory cell (level, disable and ignore-criteria
 * matrices), its criteria and the current weapon type, and calls either EnableEffect or
 * DisableEffect. Those two methods handle unique-effect registration, the weapon-equip
 * subscription, flame ground, the HUD and the penalty flag, and call virtual hooks that subclasses
 * override. Synced fields carry the enabled state and level to clients, where a hook raises
 * OnEffectEnabledLevelChangedClientside. The class also builds description text from localized
 * effect strings and keywords.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using System.Text;
using Cysharp.Threading.Tasks;

/// <summary>
/// 기본 참 클래스 (모든 참은 이 클래스를 상속받음)
/// </summary>
public class Charm_Basic : NetworkBehaviour
{   
    public const string AllArrow = "→"; //어떤 효과가 발동해서 상태가 다른 상태로 변한다! 라는 내용을 표현하기 위해서 사용 (일반적인 화살표 대신 사용)

    [Header("Weapon Related Charm?")]
    public bool isWeaponRelatedCharm = false;
    public EWeaponType relatedWeapon;
   
    [Header("Inventory")]
    [SerializeField] [SyncVar] public sbyte xIdx;
    [SerializeField] [SyncVar] public sbyte yIdx;

    [Header("Level")]
    public int maxLevel = 5;

    [Header("Unique Effect")]
    public bool isUniqueEffect = false;
    [SerializeField] [SyncVar] public bool IsEffectEnabled = false;
    public bool NetworkIsEffectEnabled { get => IsEffectEnabled; set => GeneratedSyncVarSetter(value, ref IsEffectEnabled, 4uL, null); }
    /// <summary>
    /// Holds the unclamped DisplayedLevel while enabled, or the level passed to DisableEffect
    /// otherwise. Changes fire HookEffectEnabledLevel on clients.
    /// </summary>
    [SerializeField] [SyncVar(hook = nameof(HookEffectEnabledLevel))] public int EffectEnabledLevel;
    public int NetworkEffectEnabledLevel { get => EffectEnabledLevel; set => GeneratedSyncVarSetter(value, ref EffectEnabledLevel, 8uL, HookEffectEnabledLevel); }
    /// <summary>
    /// Server-side copy of the level clamped to maxLevel. It is reset to 0 on disable, read by
    /// CurrentLevelToIdx, and passed as oldLevel to OnUpdatedLevel.
    /// </summary>
    private int limitedEffectEnabledLevel = 0;
    [SerializeField] [SyncVar] public bool IsPenaltyEnabled = false;
    public bool NetworkIsPenaltyEnabled { get => IsPenaltyEnabled; set => GeneratedSyncVarSetter(value, ref IsPenaltyEnabled, 16uL, null); }
    [SerializeField] [SyncVar] public bool IsUniqueEffectRegistered = false;
    public bool NetworkIsUniqueEffectRegistered { get => IsUniqueEffectRegistered; set => IsUniqueEffectRegistered = value; }
    /// <summary>
    /// Stays -1 until Connect, so a HUD ID built before then is "Charm_-1".
    /// </summary>
    private int itemInstanceID = -1;

    public System.Action<Charm_Basic, int> OnEffectEnabledLevelChangedClientside = null;

    [Header("Activate Stat Category")]
    public bool darkCloud = false;
    public bool flameGround = false;
    [Header("Criteria")]
    public CharmActivateCriteria criteria;

    [Header("Effect")] 
    public LocalizedString[] effectsString = new LocalizedString[] { new LocalizedString("Charm_XXXX_Effect") };
    public List<ItemEntity> connectedUniqueItems = new List<ItemEntity>();

    [Header("Effect Icon")]
    public string effectHUD_ID = "";
 
    [SyncVar] public UnitAvatar Avatar;
    public UnitAvatar NetworkAvatar { get => Avatar; set => Avatar = value; }

    /// <summary>
    /// Set by TargetItemIconDirty on the receiving client; nothing in this class clears it.
    /// </summary>
    public bool itemUpdateDirtyBit = false;

    /// <summary>
    /// With sign &gt; 0 it keeps the positive hue at alpha 0.4. With sign &lt; 0 it hands off to
    /// GetNegativeColor(sign), which also gives alpha 0.4. With sign 0 it stays opaque. Example:
    /// sign -1 with colorblind mode off gives red at alpha 0.4.
    /// </summary>
    public static Color GetPositiveColor(int sign = 0)
    {
        Color color;
        // Uses the default palette whenever the options singleton or its Options is missing.
        if (OptionsBinding.Instance && OptionsBinding.Instance.Options != null
                                    && OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 1) //색맹모드이면
        {
            color = new Color(0.059f, 0.576f, 1.000f, 1);
        }
        else
        {
            color = Color.green;
        }

        if (sign > 0)
        {
            color.a = 0.4f;
        }
        else if (sign < 0)
        {
            color = GetNegativeColor(sign);
        }

        return color;
    }
    /// <summary>
    /// Any nonzero sign, positive or negative, makes the color translucent (alpha 0.4).
    /// </summary>
    public static Color GetNegativeColor(int sign = 0)
    {
        Color color;
        if (OptionsBinding.Instance && OptionsBinding.Instance.Options != null
                                    && OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 1) //색맹모드이면
        {
            color = new Color(0.973f, 0.957f, 0.067f, 1);
        }
        else
        {
            color = Color.red;
        }

        if (sign != 0)            
        {
            color.a = 0.4f;            
        }

        return color;
    }
    public virtual ECharmCalculationOrder Order { get { return ECharmCalculationOrder.Default; } } //기본 순서 리턴
    /// <summary>
    /// Returns 0 when there is no inventory or no entry for this cell, so RefreshCharm sees a
    /// negative level only when the matrix stores one.
    /// </summary>
    public int DisplayedLevel {            
        get
        {
            int returnLevel = 0;           
            if (Inventory && Inventory.levelMatrix.TryGetValue(new ItemPosition(xIdx, yIdx), out int level1))
            {                
                returnLevel = level1;                
            }
            return returnLevel;
        }
    }

    /// <summary>
    /// 참의 카테고리 목록을 리턴 (3~6카테로리로 구성됨)
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerable<string> GetItemCategory()
    {
        // Checks NetworkAvatar first because Item dereferences the avatar's inventory without a
        // check. Returns an empty array when the avatar, item or database entry is missing.
        if (NetworkAvatar && this.Item != null)
        {
            var _item = ItemDatabase.FindItemById(this.Item.EntityID);
            if (_item)
            {
                return _item.categories;
            }
        }         
        return new string[] { };
    }
    
    /// <summary>
    /// 참의 효과 HUD를 생성시킴
    /// </summary>
    public virtual void CreateEffectHUD()
    {
        if (string.IsNullOrEmpty(effectHUD_ID))
        {
            return;
        }
        // Create and Remove both key the HUD by GetCharmHUDID, so the same entry is destroyed.
        // Both skip when effectHUD_ID is empty.
        NetworkAvatar.CreateEffectHUD(effectHUD_ID, GetCharmHUDID());        
    }
    /// <summary>
    /// 참의 효과 HUD를 파괴시킴
    /// </summary>
    public void RemoveEffectHUD()
    {
        if (string.IsNullOrEmpty(effectHUD_ID))
        {
            return;
        }
        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID());
    }
    public virtual string GetCharmHUDID()
    {
        // Example: instance ID 12 gives "Charm_12".
        return $"Charm_{itemInstanceID}";
    }
    public GridInventory Inventory
    {
        get
        {
            if (!NetworkAvatar)
            {
                return null;
            }
            return NetworkAvatar.Inventory;            
        }
    }
    public NewItemOwnInstance Item
    {
        // Unlike Inventory, this has no avatar check, so it needs a connected avatar (after
        // Connect, before Disconnect).
        get => NetworkAvatar.Inventory.FindItem(xIdx, yIdx);
    }
    /// <summary>
    /// Assigned in Connect and cleared in Disconnect. It can be null if the avatar has no
    /// WeaponControllerSimple, and the weapon-related code checks for that.
    /// </summary>
    public WeaponControllerSimple WeaponController { get; private set; }

    public virtual WeaponSkillEntity ContainsWeaponSkill
    {
        get { return null; }        
    }    

    /// <summary>
    /// The server runs OnUpdate only while the effect is enabled. Update_Client runs every frame on
    /// every instance, including the server.
    /// </summary>
    protected virtual void Update()
    {
        if (this.isServer)
        {
            if (IsEffectEnabled)
            {
                OnUpdate();
            }
        }
        Update_Client(); //클라이언트 업데이트
    }
    private void OnDestroy()
    {
#pragma warning disable CS0612 // 형식 또는 멤버는 사용되지 않습니다.
        // Drops all subscribers so they are not kept alive after this component is destroyed.
        OnEffectEnabledLevelChangedClientside = null;
#pragma warning restore CS0612 // 형식 또는 멤버는 사용되지 않습니다.
    }
    protected virtual void Update_Client()
    {
    }
    protected virtual void OnUpdate()
    {       
    }

    /// <summary>
    /// Sets the avatar and weapon controller before OnConnected so overrides can use them. Connect
    /// does not enable anything; RefreshCharm must be called to evaluate the effect.
    /// </summary>
    [Server]
    public void Connect(UnitAvatar avatar, int instanceID)
    {
        NetworkAvatar = avatar;
        WeaponController = NetworkAvatar.GetComponent<WeaponControllerSimple>();
        itemInstanceID = instanceID;
        OnConnected(instanceID);
    }
    protected virtual void OnConnected(int instanceID)
    {
    }

    [Server]
    public void Disconnect()
    {
        // Passing level 0 and no penalty, then lifting any active penalty, leaves a disconnected
        // charm with neither effect nor penalty.
        DisableEffect(0, false); //효과 비활성화
        
        if (IsPenaltyEnabled) //패널티가 활성화되어 있다면
        {
            OnDisabledPenalty(); //패널티 비활성화
            this.NetworkIsPenaltyEnabled = false; //플래그 동기화, (서버, 클라이언트)
        }
        
        // Runs before the references are cleared, so overrides can still reach the avatar and
        // weapon controller.
        OnDisconnected();        
        WeaponController = null;                
        NetworkAvatar = null;
        
    }

    [Server]
    /// <summary>
    /// 참의 기능을 업데이트 시킴
    /// </summary>
    public void RefreshCharm()
    {        
        // Needs a connected avatar, because Inventory is dereferenced directly below.
        int newLevel = DisplayedLevel;
        // A per-cell disableMatrix entry overrides the global value. Example: globalActiveValue 0
        // with a cell entry of 0 stays enabled; globalActiveValue 1 with a cell entry of 2 is
        // disabled.
        bool globalDisabled = Inventory.globalActiveValue <= 0; //비활성화
        if (Inventory.disableMatrix.TryGetValue(new ItemPosition(xIdx, yIdx), out int disabled))
        {
            globalDisabled = disabled > 0; //비활성화
        }

        bool criteriaIgnored = false;
        // A positive entry here makes the criteria check below be skipped.
        if (Inventory.ignoreCriteriaMatrix.TryGetValue(new ItemPosition(xIdx, yIdx), out int criteriaIgnored_val))
        {
            criteriaIgnored = criteriaIgnored_val > 0;
        }

        //무기 관련 참이면?, 무기 컨트롤러가 있고 (WeaponControllerSimple => WeaponSimple) 현재 무기의 타입이 참의 특화속성과 같을 때 => 특화 참 활성화
        bool isWeaponMatched = !isWeaponRelatedCharm || (WeaponController && WeaponController.currentWeapon && WeaponController.currentWeapon.weaponType == relatedWeapon);

        //상태가 비활성화 ||레벨이 0보다 낮음 || 조건을 확인했는데 조건을 충족하지 못함 || 무기 참인데 무기 특화 참이 아님
        if (globalDisabled || newLevel < 0 || (!criteriaIgnored && criteria != null && !criteria.GetCriteria(this)) || !isWeaponMatched)
        {           
            // Passing newLevel keeps the synced level at the displayed level while disabled, and
            // raises the penalty.
            DisableEffect(newLevel, true); //효과 비활성화
        }
        else
        {
            EnableEffect(); //효과 활성화
        }
    }
    protected virtual void OnDisconnected() 
    { 
    }

    protected virtual void OnEnabledEffect()
    {
    }    
    protected virtual void OnDisabledEffect()
    {      
    }    
    protected virtual void OnUpdatedLevel(int oldLevel, int newLevel)
    {        
    }
    protected virtual void OnEnabledPenalty()
    {       
    }
    protected virtual void OnDisabledPenalty()
    {
    }

    [Server]
    public void EnableEffect()
    {
        // First branch: the off-to-on transition. The else branch handles a level change while
        // already on.
        if (IsEffectEnabled == false) //효과가 비활성화 상태이면
        {
            //유니크 이펙트 등록하기
            if (isUniqueEffect)
            {
                // Returns before any state changes when another unique effect already holds the
                // slot. The effect stays off and the penalty flag is left as it was.
                if (Inventory.RegisterUniqueEffect(this) == false) //이미 등록된 유니크가 있으면 return, 등록안됨
                {
                    return;
                }
                NetworkIsUniqueEffectRegistered = true;                
            }
            
            this.NetworkIsEffectEnabled = true;
            // The synced level keeps the raw value while the local one is clamped. Example:
            // maxLevel 5 and DisplayedLevel 7 give limited 5 and synced 7.
            int limitedLevel = Mathf.Min(maxLevel, this.DisplayedLevel);
            limitedEffectEnabledLevel = limitedLevel;
            this.NetworkEffectEnabledLevel = this.DisplayedLevel;

            // Applies the current weapon immediately, then subscribes for later equips. This
            // branch only runs when the effect was off, and DisableEffect unsubscribes, so the
            // handler is added once per enable.
            if (WeaponController)
            {
                ActivateWeapon(WeaponController.currentWeapon);
                WeaponController.OnWeaponEquippeedServerside += ActivateWeapon;
            }

            if (flameGround)
            {
                NetworkAvatar.CreateFlameGround();
            }

            CreateEffectHUD(); //함수

            // Save data for the current run is loaded before OnEnabledEffect runs.
            LoadItemOnServer(SaveManager.CurrentRun);
            OnEnabledEffect();

            // The penalty is lifted only after the effect is fully enabled.
            if (IsPenaltyEnabled) //패널티가 활성화이면
            {
                OnDisabledPenalty(); //패널티 비활성화
                this.NetworkIsPenaltyEnabled = false;
            }
        }
        else //아이템이 파괴되지 않고 레벨이 변경되는 경우 => #Item Level While Gameplay
        {
            // Compares against the unclamped synced level. Example: maxLevel 5, synced 6,
            // displayed 7 still calls OnUpdatedLevel(5, 5).
            if (this.DisplayedLevel != this.EffectEnabledLevel)
            {              
                int newLevel = Mathf.Min(maxLevel, this.DisplayedLevel);
                int oldLevel = limitedEffectEnabledLevel;
                this.NetworkEffectEnabledLevel = this.DisplayedLevel;
                limitedEffectEnabledLevel = newLevel;
                OnUpdatedLevel(oldLevel, newLevel);
            }
        } 
    }

    [Server]
    public void DisableEffect(int level, bool enablePenalty = true)
    {
        // Teardown runs only when the effect is on, in this order: unique slot released, HUD
        // removed, OnDisabledEffect, weapon handler removed, flame ground destroyed, then flags
        // and levels reset.
        if (IsEffectEnabled)
        {
            if (isUniqueEffect)
            {
                NetworkIsUniqueEffectRegistered = false;
                Inventory.RemoveUniqueEffect(this);
            }
            RemoveEffectHUD();

            OnDisabledEffect();

            if (WeaponController)
            {
                WeaponController.OnWeaponEquippeedServerside -= ActivateWeapon;
            }

            if (flameGround)
            {
                NetworkAvatar.DestroyFlameGround();
            }
            this.NetworkIsEffectEnabled = false;
            this.NetworkEffectEnabledLevel = level;
            limitedEffectEnabledLevel = 0;
        }
        // Applied even if the effect was already off, but only once while the flag is false.
        if (enablePenalty && IsPenaltyEnabled == false)
        {
            OnEnabledPenalty();
            this.NetworkIsPenaltyEnabled = true;
            
        }
    }
    public virtual void OnCharmEffectRefreshed()
    {

    }
    public virtual void OnPreSetEffectRefreshed()
    {

    }

    /// <summary>
    /// 참 효과에 대한 설명을 만들기 위해 사용. 예를들어, <see cref="Charm_XNEO17"/>의 설명에 적고 싶은 수치를 만들어서 return하기
    /// </summary>
    /// <returns></returns>
    public virtual Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return null;
    }
    /// <summary>
    /// 설명 문자열 갯수 카운팅
    /// </summary>
    /// <returns></returns>
    public virtual int GetEffectStringCount()
    {
        return effectsString.Length;
    }
    /// <summary>
    /// 설명 문자열 구하기
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public virtual string GetEffectString(int idx, int level, int virtualLevelOffset, bool showAllLevel)
    {        
        // The base version ignores the level arguments. idx must be below effectsString.Length.
        return KeywordDatabase.Convert(effectsString[idx].ToString(), false, true);
    }

    /// <summary>
    /// 구슬 속성 문자열 만들기 (화/수/목/토/금/공 속성을 나타냄)
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="bullet"></param>
    protected virtual void AppendElementalString(StringBuilder builder, string bullet, string endl, int level, int virtualLevelOffset, bool showAllLevel)
    {
    }

    /// <summary>
    /// Starts with the elemental prefix. Each non-empty effect string then adds bullet, text and
    /// endl plus a newline. Example: two strings where the second is empty produce a single bullet
    /// line.
    /// </summary>
    public virtual string BuildEffectString(UnitAvatar avatar, string bullet, string endl, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        Loc.KeywordValue[] keywords = BuildKeywords(avatar, level, virtualLevelOffset, showAllLevel, ignoreAvatarStatus);
        StringBuilder stringBuilder = new StringBuilder();
        AppendElementalString(stringBuilder, bullet, endl, level, virtualLevelOffset, showAllLevel); //속성 추가

        int effectCount = GetEffectStringCount();
        for (int i = 0; i < effectCount; i++)
        {
            //원하는 효과 string 가져오기
            string origin = GetEffectString(i, level, virtualLevelOffset, showAllLevel);
            if (origin == null || origin == "") //문자열이 비어 있음, 추가하지 않음
            {
                continue;
            }
            
            stringBuilder.Append(bullet); //불렛 추가
            if (keywords != null)
            {
                stringBuilder.Append(Loc.Convert(origin, keywords)); //키워드
            }
            else
            {
                stringBuilder.Append(origin); //문자열
            }
            stringBuilder.AppendLine(endl); //개행
        }
        // Trim removes the final newline and any leading or trailing whitespace before keyword
        // conversion.
        return KeywordDatabase.Convert(stringBuilder.ToString().Trim(), false, true);
    }

    /// <summary>
    /// 패널티에 대한 설명
    /// </summary>
    /// <returns></returns>
    public virtual string GetPenaltyString()
    {
        return "";
    }

    /// <summary>
    /// Checks IsEffectEnabled again because this also runs as the equip-event handler.
    /// </summary>
    protected virtual void ActivateWeapon(WeaponSimple weapon)
    {
        if (IsEffectEnabled)
        {
            OnWeaponActivated(weapon);
        }
    }
    protected virtual void OnWeaponActivated(WeaponSimple weapon)
    {

    }
    public virtual void LoadItemOnServer(ISaveData saveData)
    {
    }

    public virtual void SaveItemOnServer(ISaveData saveData)
    {
    }

    /// <summary>
    /// Uses the clamped level, which is 0 whenever the effect is off.
    /// </summary>
    public int CurrentLevelToIdx()
    {
        return LevelToIdx(limitedEffectEnabledLevel);
    }
    /// <summary>
    /// Clamps to the inclusive range 0..maxLevel. Example: with maxLevel 5, -2 becomes 0 and 8
    /// becomes 5.
    /// </summary>
    public int LevelToIdx(int level)
    {
        int idx = level;
        if (idx < 0)
        {
            idx = 0;
        }
        if (idx > maxLevel)
        {
            idx = maxLevel;
        }
        return idx;
    }

    /// <summary>
    /// Pairs a sprite with a grid position. The parameterless constructor gives a null sprite at
    /// (0, 0).
    /// </summary>
    [System.Serializable]
    public class CharmConnectionData
    {
        public Sprite sprite;
        public Vector2Int position;
        public CharmConnectionData()
        {
            this.sprite = null;
            this.position = new Vector2Int();
        }
        public CharmConnectionData(Sprite sprite, Vector2Int position)
        {
            this.sprite = sprite;
            this.position = position;
        }
    }
    public virtual CharmConnectionData[] GetConnectedCharmPositions()
    {
        return null;
    }

    public virtual Sprite GetCustomIcon(ItemPosition pos, bool isIsntance)
    {
        return null;
    }

    public virtual int GetSubIconCount()
    {
        return 0;
    }
    public virtual Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int index)
    {
        return null;
    }
    public virtual Vector2 GetSubIconImageOffset(int index)
    {
        return Vector2.zero;
    }
    /// <summary>
    /// Runs on clients when the synced level changes and forwards the new level to any subscribers.
    /// </summary>
    void HookEffectEnabledLevel(int oldLevel, int newLevel)
    {
        OnEffectEnabledLevelChangedClientside?.Invoke(this, newLevel);
    }

    /// <summary>
    /// Runs only on the client of the given connection and flags that the item icon needs updating.
    /// </summary>
    [TargetRpc]
    protected void TargetItemIconDirty(NetworkConnectionToClient conn)
    {
        itemUpdateDirtyBit = true;
    }
}
