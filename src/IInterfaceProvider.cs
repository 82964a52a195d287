/*
 * Declares the interfaces that game objects implement for casting, aiming, cut scenes, quests,
 * save storage, UI lifecycle, tooltips, weapons and items, plus the TooltipAttachType enum. None
 * of them holds state or code; each fixes only the member shapes callers depend on. A few connect:
 * IWeapon extends ITooltip, IMagicCharm raises an event that carries the charm itself, and IQuest
 * links to a following quest through NextQuest.
 */
using Febucci.UI;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public interface IActiveCasting
{
    EActiveType ActiveType { get; }
    bool autoBindQuickSlotClientside { get; set; }
    /// <summary>
    /// aimedTarget defaults to null, so a cast can be fired at a position alone.
    /// </summary>
    void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget = null);
    string GetNameString();
    string GetEffectString(); 
    string GetEffectHeaderString(); 
    string GetEffectValueString(); 
    Sprite GetIcon();
    /// <summary>
    /// changeByLevel is an out parameter, so every implementation must assign it before returning.
    /// </summary>
    float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset);
    float GetCooldownRatio();
}

public interface IAimable
{
    void Aim(Vector2 position);
}

public interface IAvatarStuckModule
{
    void CancelAction();
}

public interface ICastAnimation
{
    bool DoCastValidation();
    /// <summary>
    /// Reports the cast's progress through the passed callbacks rather than a return value;
    /// isChannelingMagic and isUsingMagic are functions the implementer can call to read the
    /// caster's current state.
    /// </summary>
    void CastButtonDownServerside(SkillController skillController, Charm_Magic requiresAnimation, Vector2 attackPoint, Action onBeginCast, Func<EChannelingType> isChannelingMagic, Action<Vector2> onStartFire, Func<bool> isUsingMagic, Action onStopFire, Action onEndCast);
}

public interface ICharmSummonInfo
{
    Texture2D SummonUnitImage { get; }
    Vector2 SummonUnitImageOffset { get; }
    UnitAvatar SummonUnit { get; }
}

public interface ICompanionCharm
{
    string GetCompanionName(int level);
    Sprite GetCompanionIcon(int level);
    string GetCompanionDescription(int level);
    string GetCompanionParamHeader(int level);
    string GetCompanionParamValue(int level);

    void SetChaoticMode(bool value);
}

public interface ICutSceneWithActors
{
    CutScenePosition[] GetPositions();
    CutSceneActor[] GetActors();
    CutSceneLight[] GetLights();
}

public interface IEnterEvent
{
    /// <summary>
    /// Returns an IEnumerator, so Unity can run it as a coroutine spread over frames.
    /// </summary>
    System.Collections.IEnumerator EnterEvent();
}

public interface IFloorProp
{
    void SetFloorGeneratorServer(FloorGenerator floorGenerator);
}

public interface IHardPatternUnit
{
    bool HardPatternActivated { get; set; }
}

public interface IHitboxYLayerChecker
{
    int HitboxLayer { get; }
}


//루팅으로 얻을 수 있는 아이템에 대한 인터페이스
public interface IItemEntity
{
    int IEntityID { get; }
}

//인벤토리에 있는 아이템에 대한 인터페이스
public interface IItemInstance
{
    int IUID { get; }
}

public interface IKeywordValueConvertible
{
    /// <summary>
    /// Tuple elements are unnamed, so callers read each pair by position.
    /// </summary>
    List<(string, string)> ConvertValue();
}

public interface IMagicCharm
{
    /// <summary>
    /// The event passes the raising charm first, so one handler can serve several charms.
    /// </summary>
    event Action<IMagicCharm, ActiveSkill> OnCreateMagic;

    ActiveSkillEntity ContainedMagic { get; }

    int GetCost(UnitAvatar avatar, int level, bool ignoreAvatarStatus = false);

    int AdditionalCost { get; set; }
    float AdditionalCoolTime { get; set; }
}

public interface IPower
{
    void SetPowerByLever(bool value);
}

public interface IQuest
{
    string ID { get; }
    bool IsDestinyQuest { get; }
    IQuest NextQuest { get; }

    LocalizedString QuestName { get; }
    LocalizedString QuestDescription { get; }

    QuestReward[] GetQuestRewards();

    /// <summary>
    /// The count and indexed getter go together: loop i from 0 while below ObjectivesCount, and
    /// likewise for fail criteria.
    /// </summary>
    int ObjectivesCount { get; }
    QuestCheckMethod GetObjectivePrefab(int i);

    int FailCriteriasCount { get; }
    QuestCheckMethod GetFailCriteriaPrefab(int i);
}

public interface IRandomID
{
    int RandomID { get; }

    /// <summary>
    /// Mirror's Server attribute marks the method as meant to run on the server.
    /// </summary>
    [Server]
    void SetRandomID(int id);
}

public interface ISaveData
{
    /// <summary>
    /// Every getter takes a fallback value; only GetInt supplies a default for it, 0.
    /// </summary>
    float GetFloat(string key, float fallback);
    int GetInt(string key, int fallback = 0);
    long GetLong(string key, long fallback);
    string GetString(string key, string fallback);
    bool GetBool(string key, bool fallback);

    void SetFloat(string key, float value);
    void SetInt(string key, int value);
    void SetLong(string key, long value);
    void SetString(string key, string value);
    void SetBool(string key, bool value);

    bool ContainsKey(string key);

    void Save();
    void CreateBackup();
}

public interface ISkillAttachable
{
    void Connect(ActiveSkill skill);
}

/// <summary>
/// Tooltip placement space: a UI anchored position or a world position.
/// </summary>
public enum TooltipAttachType
{
    UIAnchoredPosition,
    WorldPosition,
}

public interface ITooltip
{
    string Name { get; }
    string Context { get; }
}

public interface ITrap
{
    void SetAvailable(bool active);
}

public interface IUIBase
{
    void SetRoot(UIRoot parent);

    void Open();
    void Close();
    bool IsOpened { get; }

    bool CanBeSearchedByTypeHash { get; }
}

public interface IUIPlayerSettable
{
    void Connect(GameObject playerObject);

    void Disconnect();
}

public interface IUITooltipOpener
{
    bool Showing { get; set; }
    UI_BaseTooltip LastTooltip { get; set; }
}

public interface IXml
{
    System.Xml.Linq.XElement Export();

    void Import(System.Xml.Linq.XElement element);
}

/// <summary>
/// Extends ITooltip, so every weapon also exposes Name and Context.
/// </summary>
public interface IWeapon : ITooltip
{
    public WeaponEntity Entity { get; }
    public int StatusCount { get; }

    public int Quality { get; }

    public int EnhancementTier { get; }

    public float MinimumDamage { get; }
    public float MaximumDamage { get; }

    WeaponUniqueEffectInformation WeaponUniqueEffectInformation { get; }
    /// <summary>
    /// Pair idx with StatusCount, as GetSubAction pairs with GetSubActionCount.
    /// </summary>
    StatusInstance GetStatus(int idx);

    int GetSubActionCount();
    MicroActionInformation GetSubAction(int idx);
}

public interface IWeaponBasedStatus
{
    void SetWeapon(WeaponControllerSimple weaponController);
}
