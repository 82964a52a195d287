/*
 * Mirror networking members of UnitAvatar. Each Network* property wraps one replicated field and
 * passes writes to the base setter along with that field's own dirty bit. Eleven of these fields
 * also pass a change hook. Only changed values are flagged for the next state sync. The static
 * constructor registers 21 commands and 23 client calls by signature string, each bound to a
 * static invoker. An invoker checks that it runs on the expected side and logs an error if not;
 * otherwise it reads the arguments in parameter order and calls the instance method. Small static
 * helpers write item-addition failures into state owned by the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Mirror;
using Mirror.RemoteCalls;
using FMODUnity;
using Febucci.UI;
using Cysharp.Threading.Tasks;

public partial class UnitAvatar : CombatBehaviour, IRandomID {

    /// <summary>
    /// The getter returns the backing field directly. The setter passes the new value, the field by
    /// reference and dirty bit 1 (bit 0) to GeneratedSyncVarSetter. That setter writes and flags
    /// the field only when the value differs, so assigning the current value queues nothing for
    /// replication. Every property down to flameGround follows this shape, each with the next power
    /// of two as its bit.
    /// </summary>
    public int NetworkrandomID {
        get {
            return randomID;
        }
        [param: In]
        set {
            // The null last argument means no hook runs when randomID changes. Fields that need a
            // reaction pass one of the delegate properties declared further down instead.
            base.GeneratedSyncVarSetter<int>(value, ref this.randomID, 1uL, null);
        }
    }

    /// <summary>
    /// Strings are compared by value before the write. Assigning an equal string built elsewhere
    /// does not set bit 2.
    /// </summary>
    public string NetworkdefaultNameKey {
        get {
            return defaultNameKey;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<string>(value, ref this.defaultNameKey, 2uL, null);
        }
    }

    /// <summary>
    /// showHPBar is an int rather than a bool, and it is the first field here with a hook. On a
    /// real change, HookUnitHPBarEnabledCount can receive the old and new counts, for example (0,
    /// 1) when the value goes from 0 to 1.
    /// </summary>
    public int NetworkshowHPBar {
        get {
            return showHPBar;
        }
        [param: In]
        set {
            // The hook delegate is read from its property at each write and handed over with bit
            // 4, so the setter knows both which bit to flag and which method to notify.
            base.GeneratedSyncVarSetter<int>(value, ref this.showHPBar, 4uL, _Mirror_SyncVarHookDelegate_showHPBar);
        }
    }

    /// <summary>
    /// Float fields are compared exactly, so any change sets bit 8 and resends hp, even 100f to
    /// 99.999f. Code that rewrites hp with tiny drift keeps this bit dirty.
    /// </summary>
    public float Networkhp {
        get {
            return hp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.hp, 8uL, null);
        }
    }

    /// <summary>
    /// mp is an int on bit 16, so fractional mana cannot be replicated through this property.
    /// </summary>
    public int Networkmp {
        get {
            return mp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.mp, 16uL, null);
        }
    }

    /// <summary>
    /// reservedMp has its own bit 32, separate from mp's bit 16. Changing only one of them marks
    /// only that field.
    /// </summary>
    public int NetworkreservedMp {
        get {
            return reservedMp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.reservedMp, 32uL, null);
        }
    }

    /// <summary>
    /// maxHp (bit 64) and finalMaxHp (bit 128) replicate independently. This setter does nothing to
    /// keep them consistent with each other or with hp, so whoever writes one must also write any
    /// value that depends on it.
    /// </summary>
    public float NetworkmaxHp {
        get {
            return maxHp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.maxHp, 64uL, null);
        }
    }

    public float NetworkfinalMaxHp {
        get {
            return finalMaxHp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.finalMaxHp, 128uL, null);
        }
    }

    /// <summary>
    /// Several flags, such as isHPCursed, are sbyte rather than bool. Any different sbyte value
    /// counts as a change, so moving from 1 to 2 sets bit 256 just as 0 to 1 would.
    /// </summary>
    public sbyte NetworkisHPCursed {
        get {
            return isHPCursed;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.isHPCursed, 256uL, null);
        }
    }

    /// <summary>
    /// cursedMaxHp is an int on bit 512, while maxHp is a float; each replicates on its own bit.
    /// </summary>
    public int NetworkcursedMaxHp {
        get {
            return cursedMaxHp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.cursedMaxHp, 512uL, null);
        }
    }

    public int NetworkmaxMp {
        get {
            return maxMp;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.maxMp, 1024uL, null);
        }
    }

    public int Networkattack {
        get {
            return attack;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.attack, 2048uL, null);
        }
    }

    /// <summary>
    /// additionalLife (bit 4096) and additionalLifeUsed (bit 8192) are separate sbyte fields. A
    /// change to either resends only that one, within the sbyte range of -128 to 127.
    /// </summary>
    public sbyte NetworkadditionalLife {
        get {
            return additionalLife;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.additionalLife, 4096uL, null);
        }
    }

    public sbyte NetworkadditionalLifeUsed {
        get {
            return additionalLifeUsed;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.additionalLifeUsed, 8192uL, null);
        }
    }

    /// <summary>
    /// canBeTarget is another sbyte flag, on bit 16384 (2^14), with no hook.
    /// </summary>
    public sbyte NetworkcanBeTarget {
        get {
            return canBeTarget;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.canBeTarget, 16384uL, null);
        }
    }

    /// <summary>
    /// faction passes HookFactionValue through its delegate property. A change from one string to
    /// another can call the hook with both strings; setting the same string again calls nothing.
    /// </summary>
    public string Networkfaction {
        get {
            return faction;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<string>(value, ref this.faction, 32768uL, _Mirror_SyncVarHookDelegate_faction);
        }
    }

    public float NetworkremainingSuperArmor {
        get {
            return remainingSuperArmor;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.remainingSuperArmor, 65536uL, null);
        }
    }

    /// <summary>
    /// This field's hook is HookMaxSuperArmorValue, while remainingSuperArmor just above has none.
    /// Only changes to the maximum produce a callback.
    /// </summary>
    public float NetworkInitializedMaxSuperArmor {
        get {
            return InitializedMaxSuperArmor;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.InitializedMaxSuperArmor, 131072uL, _Mirror_SyncVarHookDelegate_InitializedMaxSuperArmor);
        }
    }

    public bool NetworkhitStuck {
        get {
            return hitStuck;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<bool>(value, ref this.hitStuck, 262144uL, null);
        }
    }

    /// <summary>
    /// currentHitStuckLevel (2^19) sits on the bit right after hitStuck (2^18), but the two are
    /// written and flagged separately.
    /// </summary>
    public int NetworkcurrentHitStuckLevel {
        get {
            return currentHitStuckLevel;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.currentHitStuckLevel, 524288uL, null);
        }
    }

    /// <summary>
    /// receivedDamage (2^20) and receivedShieldDamage (2^21) are floats compared exactly, so
    /// writing the same total twice sends nothing.
    /// </summary>
    public float NetworkreceivedDamage {
        get {
            return receivedDamage;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.receivedDamage, 1048576uL, null);
        }
    }

    public float NetworkreceivedShieldDamage {
        get {
            return receivedShieldDamage;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.receivedShieldDamage, 2097152uL, null);
        }
    }

    /// <summary>
    /// IsDead uses bit 4194304, which is 2^22. Like most fields here it has no hook, so code that
    /// reacts to death cannot rely on a sync var callback from this property.
    /// </summary>
    public bool NetworkIsDead {
        get {
            return IsDead;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<bool>(value, ref this.IsDead, 4194304uL, null);
        }
    }

    /// <summary>
    /// isInBattle is an sbyte on bit 2^23.
    /// </summary>
    public sbyte NetworkisInBattle {
        get {
            return isInBattle;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.isInBattle, 8388608uL, null);
        }
    }

    /// <summary>
    /// isCounterInvincibleApplied (2^24) and parryInvincibleApplied (2^25) each carry their own
    /// hook, so changing one calls only its own handler.
    /// </summary>
    public sbyte NetworkisCounterInvincibleApplied {
        get {
            return isCounterInvincibleApplied;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.isCounterInvincibleApplied, 16777216uL, _Mirror_SyncVarHookDelegate_isCounterInvincibleApplied);
        }
    }

    public sbyte NetworkparryInvincibleApplied {
        get {
            return parryInvincibleApplied;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.parryInvincibleApplied, 33554432uL, _Mirror_SyncVarHookDelegate_parryInvincibleApplied);
        }
    }

    /// <summary>
    /// currentMoney uses bit 67108864 (2^26). Its hook is HandleMoneyChanged, mapped through the
    /// delegate property near the bottom, rather than a Hook-prefixed method.
    /// </summary>
    public int NetworkcurrentMoney {
        get {
            return currentMoney;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<int>(value, ref this.currentMoney, 67108864uL, _Mirror_SyncVarHookDelegate_currentMoney);
        }
    }

    /// <summary>
    /// isInStun (2^27) and isSnared (2^28) both pass hooks, so a true or false flip reaches
    /// HookStunValue or HookSnareValue with the old and new values.
    /// </summary>
    public bool NetworkisInStun {
        get {
            return isInStun;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<bool>(value, ref this.isInStun, 134217728uL, _Mirror_SyncVarHookDelegate_isInStun);
        }
    }

    public bool NetworkisSnared {
        get {
            return isSnared;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<bool>(value, ref this.isSnared, 268435456uL, _Mirror_SyncVarHookDelegate_isSnared);
        }
    }

    public float NetworkmoveSpeed {
        get {
            return moveSpeed;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.moveSpeed, 536870912uL, null);
        }
    }

    /// <summary>
    /// moveSpeedMultiplier (2^30) passes HookMoveSpeedMulValue. Its neighbours moveSpeed,
    /// frostbiteMoveSpeedMultiplier and localMoveSpeedMultiplier pass none, so only this multiplier
    /// produces a hook call.
    /// </summary>
    public float NetworkmoveSpeedMultiplier {
        get {
            return moveSpeedMultiplier;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.moveSpeedMultiplier, 1073741824uL, _Mirror_SyncVarHookDelegate_moveSpeedMultiplier);
        }
    }

    public float NetworkfrostbiteMoveSpeedMultiplier {
        get {
            return frostbiteMoveSpeedMultiplier;
        }
        [param: In]
        set {
            // Bit 2147483648 is 2^31, the first mask beyond int range. The uL suffix keeps every
            // mask a 64-bit ulong, which leaves room up to 2^63. A new field needs an unused power
            // of two; sharing a bit would make two fields flag each other.
            base.GeneratedSyncVarSetter<float>(value, ref this.frostbiteMoveSpeedMultiplier, 2147483648uL, null);
        }
    }

    public float NetworklocalMoveSpeedMultiplier {
        get {
            return localMoveSpeedMultiplier;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.localMoveSpeedMultiplier, 4294967296uL, null);
        }
    }

    /// <summary>
    /// blockMoveByInput (2^33) is an sbyte, so values other than 0 and 1 replicate as they are.
    /// </summary>
    public sbyte NetworkblockMoveByInput {
        get {
            return blockMoveByInput;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.blockMoveByInput, 8589934592uL, null);
        }
    }

    public bool NetworkisInputReceived {
        get {
            return isInputReceived;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<bool>(value, ref this.isInputReceived, 17179869184uL, null);
        }
    }

    /// <summary>
    /// canMoveCount is an sbyte, so it holds -128 to 127, and a count pushed past that wraps in
    /// unchecked arithmetic before it reaches this setter.
    /// </summary>
    public sbyte NetworkcanMoveCount {
        get {
            return canMoveCount;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.canMoveCount, 34359738368uL, null);
        }
    }

    public sbyte NetworkCanRun {
        get {
            return CanRun;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<sbyte>(value, ref this.CanRun, 68719476736uL, null);
        }
    }

    public bool NetworkisGuardEnabled {
        get {
            return isGuardEnabled;
        }
        [param: In]
        set {
            // isGuardEnabled (2^37) passes HookGuardEnabledValue, while guardAngle (2^38) and
            // guardAngleOffset (2^39) below pass no hook.
            base.GeneratedSyncVarSetter<bool>(value, ref this.isGuardEnabled, 137438953472uL, _Mirror_SyncVarHookDelegate_isGuardEnabled);
        }
    }

    public float NetworkguardAngle {
        get {
            return guardAngle;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.guardAngle, 274877906944uL, null);
        }
    }

    public float NetworkguardAngleOffset {
        get {
            return guardAngleOffset;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<float>(value, ref this.guardAngleOffset, 549755813888uL, null);
        }
    }

    /// <summary>
    /// currentLookingLocalPosition replicates a whole Vector2 on bit 2^40, so a change to either
    /// component resends both.
    /// </summary>
    public Vector2 NetworkcurrentLookingLocalPosition {
        get {
            return currentLookingLocalPosition;
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter<Vector2>(value, ref this.currentLookingLocalPosition, 1099511627776uL, null);
        }
    }

    /// <summary>
    /// Leader refers to another networked UnitAvatar, so it is synced through ___LeaderNetId rather
    /// than as a value. The getter asks the base class for the behaviour identified by that id and
    /// passes Leader by reference so the resolved object can be kept there.
    /// </summary>
    public UnitAvatar NetworkLeader {
        get {
            return base.GetSyncVarNetworkBehaviour<UnitAvatar>(___LeaderNetId, ref Leader);
        }
        [param: In]
        set {
            // Both the object field and ___LeaderNetId are passed by reference, so the setter
            // keeps them in step. It sets bit 2^41 and hands over HookLeaderValue.
            base.GeneratedSyncVarSetter_NetworkBehaviour<UnitAvatar>(value, ref Leader, 2199023255552uL, _Mirror_SyncVarHookDelegate_Leader, ref ___LeaderNetId);
        }
    }

    /// <summary>
    /// flameGround follows the same id-based pattern on bit 2^42, the highest mask in this class,
    /// and passes no hook.
    /// </summary>
    public UnitElemental_FlameGround NetworkflameGround {
        get {
            return base.GetSyncVarNetworkBehaviour<UnitElemental_FlameGround>(___flameGroundNetId, ref flameGround);
        }
        [param: In]
        set {
            base.GeneratedSyncVarSetter_NetworkBehaviour<UnitElemental_FlameGround>(value, ref flameGround, 4398046511104uL, null, ref ___flameGroundNetId);
        }
    }

    /// <summary>
    /// Returning true tells the base NetworkBehaviour check that this type carries its sync var and
    /// remote call members.
    /// </summary>
    public override bool Weaved() {
        return true;
    }

    /// <summary>
    /// Server-side body of CmdAddOrphanedStatusInstance. It builds a status entity from the given
    /// key through StatusDatabase and records it in orphanedStatusInstancesServerside. Only then
    /// does it target this unit and apply the status, so the list holds the instance even if
    /// SetTarget or ApplyStatus throws.
    /// </summary>
    protected void UserCode_CmdAddOrphanedStatusInstance__String(string status) {
        var instance = StatusDatabase.CreateStatusEntity(status);
        orphanedStatusInstancesServerside.Add(instance);
        instance.SetTarget(this);
        instance.ApplyStatus(true);
    }

    /// <summary>
    /// Entry point for the incoming command. When the server is not active it only logs and reads
    /// nothing. Otherwise it reads one string, the only argument, and runs the body above on the
    /// receiving UnitAvatar.
    /// </summary>
    protected static void InvokeUserCode_CmdAddOrphanedStatusInstance__String(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdAddOrphanedStatusInstance called on client.");
        }
        else {
            ((UnitAvatar)obj).UserCode_CmdAddOrphanedStatusInstance__String(reader.ReadString());
        }
    }

    /// <summary>
    /// Server body of CmdFallingDamage. It forwards the amount unchanged to LocalFallingDamage,
    /// with no scaling or clamping here.
    /// </summary>
    protected void UserCode_CmdFallingDamage__Single(float fallingDamage) {
        LocalFallingDamage(fallingDamage);
    }

    /// <summary>
    /// Reads exactly one float, matching the single parameter in the registered signature.
    /// </summary>
    protected static void InvokeUserCode_CmdFallingDamage__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdFallingDamage called on client.");
        }
        else {
            ((UnitAvatar)obj).UserCode_CmdFallingDamage__Single(reader.ReadFloat());
        }
    }

    /// <summary>
    /// Same forwarding shape as the falling-damage body, but into LocalApplySystemDamage.
    /// </summary>
    protected void UserCode_CmdApplySystemDamage__Single(float damage) {
        LocalApplySystemDamage(damage);
    }

    protected static void InvokeUserCode_CmdApplySystemDamage__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdApplySystemDamage called on client.");
        }
        else {
            ((UnitAvatar)obj).UserCode_CmdApplySystemDamage__Single(reader.ReadFloat());
        }
    }

    /// <summary>
    /// Hook delegates handed to the setters above. Each is an expression-bodied property, so every
    /// read converts the method group into a new Action. The two parameters are the old value then
    /// the new value, typed like the field the delegate serves.
    /// </summary>
    protected Action<int, int> _Mirror_SyncVarHookDelegate_showHPBar => HookUnitHPBarEnabledCount;
    protected Action<string, string> _Mirror_SyncVarHookDelegate_faction => HookFactionValue;
    protected Action<float, float> _Mirror_SyncVarHookDelegate_InitializedMaxSuperArmor => HookMaxSuperArmorValue;
    protected Action<sbyte, sbyte> _Mirror_SyncVarHookDelegate_isCounterInvincibleApplied => HookCounterInvincibleValue;
    protected Action<sbyte, sbyte> _Mirror_SyncVarHookDelegate_parryInvincibleApplied => HookParryInvincibleValue;
    protected Action<int, int> _Mirror_SyncVarHookDelegate_currentMoney => HandleMoneyChanged;
    protected Action<bool, bool> _Mirror_SyncVarHookDelegate_isInStun => HookStunValue;
    protected Action<bool, bool> _Mirror_SyncVarHookDelegate_isSnared => HookSnareValue;
    protected Action<float, float> _Mirror_SyncVarHookDelegate_moveSpeedMultiplier => HookMoveSpeedMulValue;
    protected Action<bool, bool> _Mirror_SyncVarHookDelegate_isGuardEnabled => HookGuardEnabledValue;
    /// <summary>
    /// Leader's hook is typed on UnitAvatar, so it receives the previous and new leader objects
    /// rather than their network ids.
    /// </summary>
    protected Action<UnitAvatar, UnitAvatar> _Mirror_SyncVarHookDelegate_Leader => HookLeaderValue;

    /// <summary>
    /// Id wrappers that hold the network identity behind Leader and flameGround. The getters above
    /// read them and the setters update them.
    /// </summary>
    protected NetworkBehaviourSyncVar ___LeaderNetId;
    protected NetworkBehaviourSyncVar ___flameGroundNetId;

    /// <summary>
    /// Command invoker pattern repeated below: check NetworkServer.active and only log if it is
    /// false, otherwise cast obj and read the arguments. Unlike the three invokers above, these
    /// call the Cmd method itself on the server instance. This one reads a single Safe with the
    /// generic reader.
    /// </summary>
    protected static void InvokeUserCode_CmdAcquireAllItemFromSafe__Safe(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdAcquireAllItemFromSafe called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdAcquireAllItemFromSafe(reader.Read<Safe>());
        }
    }

    /// <summary>
    /// The two sbytes are read after the Safe, in the method's parameter order. The sender writes
    /// them in that same order, so reordering either side would shift bytes into the wrong
    /// argument.
    /// </summary>
    protected static void InvokeUserCode_CmdAcquireItemFromSafe__Safe__SByte__SByte(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdAcquireItemFromSafe called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdAcquireItemFromSafe(reader.Read<Safe>(), reader.ReadSByte(), reader.ReadSByte());
        }
    }

    /// <summary>
    /// CmdAddMoney, CmdSetMoney and CmdSubMoney each read one int and pass it on exactly as read,
    /// negative values included.
    /// </summary>
    protected static void InvokeUserCode_CmdAddMoney__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdAddMoney called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdAddMoney(reader.ReadInt());
        }
    }

    /// <summary>
    /// Six arguments are read: a UnitAvatar and a GridInventory as network references, then four
    /// sbytes in signature order. C# evaluates call arguments left to right, which keeps these
    /// reads aligned with the written order.
    /// </summary>
    protected static void InvokeUserCode_CmdBuyFromShop__UnitAvatar__GridInventory__SByte__SByte__SByte__SByte(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdBuyFromShop called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdBuyFromShop(reader.Read<UnitAvatar>(), reader.Read<GridInventory>(), reader.ReadSByte(), reader.ReadSByte(), reader.ReadSByte(), reader.ReadSByte());
        }
    }

    /// <summary>
    /// The UnitAvatar argument is read before the int amount, as in the registered signature.
    /// </summary>
    protected static void InvokeUserCode_CmdGiveMoney__UnitAvatar__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdGiveMoney called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdGiveMoney(reader.Read<UnitAvatar>(), reader.ReadInt());
        }
    }

    /// <summary>
    /// CmdHeal, CmdRevive and CmdSetHP each read a single float and hand it on with no range check
    /// here.
    /// </summary>
    protected static void InvokeUserCode_CmdHeal__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdHeal called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdHeal(reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_CmdReceivePotionDrinkEvent__PotionEffect(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdReceivePotionDrinkEvent called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdReceivePotionDrinkEvent(reader.Read<PotionEffect>());
        }
    }

    protected static void InvokeUserCode_CmdRevive__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdRevive called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdRevive(reader.ReadFloat());
        }
    }

    /// <summary>
    /// Reads a UnitAvatar, a GridInventory and an int, while CmdSellToShop below reads two sbytes
    /// in place of the int.
    /// </summary>
    protected static void InvokeUserCode_CmdSellToShopInTempStorage__UnitAvatar__GridInventory__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSellToShopInTempStorage called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSellToShopInTempStorage(reader.Read<UnitAvatar>(), reader.Read<GridInventory>(), reader.ReadInt());
        }
    }

    protected static void InvokeUserCode_CmdSellToShop__UnitAvatar__GridInventory__SByte__SByte(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSellToShop called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSellToShop(reader.Read<UnitAvatar>(), reader.Read<GridInventory>(), reader.ReadSByte(), reader.ReadSByte());
        }
    }

    /// <summary>
    /// Reads the string before the int. Swapping them would misread the message.
    /// </summary>
    protected static void InvokeUserCode_CmdSetDungeonEnvironment__String__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSetDungeonEnvironment called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSetDungeonEnvironment(reader.ReadString(), reader.ReadInt());
        }
    }

    protected static void InvokeUserCode_CmdSetHP__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSetHP called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSetHP(reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_CmdSetMoney__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSetMoney called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSetMoney(reader.ReadInt());
        }
    }

    protected static void InvokeUserCode_CmdSetPositionForSnare__Vector3(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSetPositionForSnare called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSetPositionForSnare(reader.ReadVector3());
        }
    }

    /// <summary>
    /// This command has no arguments, so the reader is not touched; CmdStopBattle below works the
    /// same way.
    /// </summary>
    protected static void InvokeUserCode_CmdStartBattle(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdStartBattle called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdStartBattle();
        }
    }

    /// <summary>
    /// Reads an int then a float, matching CmdStartHitFeedback(System.Int32,System.Single).
    /// </summary>
    protected static void InvokeUserCode_CmdStartHitFeedback__Int32__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdStartHitFeedback called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdStartHitFeedback(reader.ReadInt(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_CmdStopBattle(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdStopBattle called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdStopBattle();
        }
    }

    protected static void InvokeUserCode_CmdSubMoney__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSubMoney called on client.");
        }
        else {
            ((UnitAvatar)obj).CmdSubMoney(reader.ReadInt());
        }
    }

    /// <summary>
    /// RPC invokers mirror the command ones with the opposite check. They run only while
    /// NetworkClient.active, so a process with no active client logs instead of running client
    /// code. This one reads an int and an ItemAdditionCheckResult.
    /// </summary>
    protected static void InvokeUserCode_RpcAcquireItemFromSafe__Int32__ItemAdditionCheckResult(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcAcquireItemFromSafe called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcAcquireItemFromSafe(reader.ReadInt(), reader.Read<ItemAdditionCheckResult>());
        }
    }

    /// <summary>
    /// DamageData arrives as one value through the generic reader, so all of its contents come from
    /// a single read.
    /// </summary>
    protected static void InvokeUserCode_RpcApplyDamage__DamageData(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcApplyDamage called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcApplyDamage(reader.Read<DamageData>());
        }
    }

    protected static void InvokeUserCode_RpcCancelCurrentAction(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcCancelCurrentAction called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcCancelCurrentAction();
        }
    }

    protected static void InvokeUserCode_RpcCreateAdditionalLifeFx(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcCreateAdditionalLifeFx called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcCreateAdditionalLifeFx();
        }
    }

    protected static void InvokeUserCode_RpcCreateParryFx__Vector3__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcCreateParryFx called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcCreateParryFx(reader.ReadVector3(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_RpcCreateSuperArmorBreakFx__Vector3__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcCreateSuperArmorBreakFx called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcCreateSuperArmorBreakFx(reader.ReadVector3(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_RpcDie(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcDie called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcDie();
        }
    }

    protected static void InvokeUserCode_RpcDodgeInvincibleFeedback__Vector3__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcDodgeInvincibleFeedback called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcDodgeInvincibleFeedback(reader.ReadVector3(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_RpcGuardFx__Vector3__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcGuardFx called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcGuardFx(reader.ReadVector3(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_RpcPerfectGuardFx__Vector3__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcPerfectGuardFx called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcPerfectGuardFx(reader.ReadVector3(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_RpcResetAttackDash(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcResetAttackDash called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcResetAttackDash();
        }
    }

    protected static void InvokeUserCode_RpcRevive(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRevive called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcRevive();
        }
    }

    protected static void InvokeUserCode_RpcSetAttackDash__Vector3__EAttackDashCurveType__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSetAttackDash called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcSetAttackDash(reader.ReadVector3(), reader.Read<EAttackDashCurveType>(), reader.ReadFloat());
        }
    }

    /// <summary>
    /// The DamageFeedback array is read in one call. The method therefore receives the whole batch
    /// together rather than one particle per message.
    /// </summary>
    protected static void InvokeUserCode_RpcShowAllDamageParticles__DamageFeedbackArray(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcShowAllDamageParticles called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcShowAllDamageParticles(reader.Read<DamageFeedback[]>());
        }
    }

    /// <summary>
    /// Seven arguments are read in order: position, text, color, int, bool and two UnitAvatar
    /// references. Both references have the same type, so only their position in the stream tells
    /// them apart.
    /// </summary>
    protected static void InvokeUserCode_RpcShowDamageParticle__Vector2__String__Color__Int32__Boolean__UnitAvatar__UnitAvatar(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcShowDamageParticle called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcShowDamageParticle(reader.ReadVector2(), reader.ReadString(), reader.ReadColor(), reader.ReadInt(), reader.ReadBool(), reader.Read<UnitAvatar>(), reader.Read<UnitAvatar>());
        }
    }

    protected static void InvokeUserCode_RpcStartSnare(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcStartSnare called on server.");
        }
        else {
            ((UnitAvatar)obj).RpcStartSnare();
        }
    }

    /// <summary>
    /// Target RPC invoker: the connection argument is not read from the message.
    /// NetworkServer.localConnection is passed for it, and only the two strings come from the
    /// reader.
    /// </summary>
    protected static void InvokeUserCode_TargetCreateEffectHUD__NetworkConnectionToClient__String__String(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetCreateEffectHUD called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetCreateEffectHUD(NetworkServer.localConnection, reader.ReadString(), reader.ReadString());
        }
    }

    protected static void InvokeUserCode_TargetDestroyEffectHUD__NetworkConnectionToClient__String(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetDestroyEffectHUD called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetDestroyEffectHUD(NetworkServer.localConnection, reader.ReadString());
        }
    }

    /// <summary>
    /// Same connection handling as the other target invokers. The only data read is one
    /// UnitKillData.
    /// </summary>
    protected static void InvokeUserCode_TargetKillUnit__NetworkConnectionToClient__UnitKillData(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetKillUnit called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetKillUnit(NetworkServer.localConnection, reader.Read<UnitKillData>());
        }
    }

    /// <summary>
    /// Reads the string key before the float fill amount.
    /// </summary>
    protected static void InvokeUserCode_TargetSetEffectHUDFillAmount__NetworkConnectionToClient__String__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetSetEffectHUDFillAmount called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetSetEffectHUDFillAmount(NetworkServer.localConnection, reader.ReadString(), reader.ReadFloat());
        }
    }

    protected static void InvokeUserCode_TargetSetEffectHUDFlash__NetworkConnectionToClient__String(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetSetEffectHUDFlash called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetSetEffectHUDFlash(NetworkServer.localConnection, reader.ReadString());
        }
    }

    protected static void InvokeUserCode_TargetSetEffectHUDValue__NetworkConnectionToClient__String__String(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetSetEffectHUDValue called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetSetEffectHUDValue(NetworkServer.localConnection, reader.ReadString(), reader.ReadString());
        }
    }

    /// <summary>
    /// Reads a single Vector3 after the connection is supplied from NetworkServer.localConnection.
    /// </summary>
    protected static void InvokeUserCode_TargetSetPositionForSnare__NetworkConnectionToClient__Vector3(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetSetPositionForSnare called on server.");
        }
        else {
            ((UnitAvatar)obj).TargetSetPositionForSnare(NetworkServer.localConnection, reader.ReadVector3());
        }
    }

    /// <summary>
    /// Writes all three tuple members at once: error becomes true, and the item's id and result are
    /// recorded. Whatever the tuple held before is overwritten, so after several failures only the
    /// last one remains.
    /// </summary>
    static void RestoreFailedItem(ItemEntity item, ItemAdditionCheckResult result, ref (bool error, int errorItemEntityID, ItemAdditionCheckResult errorResult) state) {
        state = (true, item.id, result);
    }

    /// <summary>
    /// Same recording as the tuple version, but on a state passed by ref, so the caller's own value
    /// is changed. Each call overwrites the earlier error, leaving only the last failure.
    /// </summary>
    static void RecordAdditionError(ItemEntity item, ItemAdditionCheckResult result, ref ItemAdditionErrorState state) {
        state.error = true;
        state.errorItemEntityID = item.id;
        state.errorResult = result;
    }

    /// <summary>
    /// Overload with the same three writes for ItemAdditionErrorStateAlt, so either state type is
    /// filled in the same way.
    /// </summary>
    static void RecordAdditionError(ItemEntity item, ItemAdditionCheckResult result, ref ItemAdditionErrorStateAlt state) {
        state.error = true;
        state.errorItemEntityID = item.id;
        state.errorResult = result;
    }

    /// <summary>
    /// Runs when the type is initialized. It sets up the shared static tables and registers every
    /// remote call of UnitAvatar with the library.
    /// </summary>
    static UnitAvatar() {
        // enumToString starts empty; nothing in this file adds ECustomStat entries to it.
        enumToString = new Dictionary<ECustomStat, string>();
        // Ten offsets in mirrored pairs, where each pair shares y and flips the sign of x, for
        // example (-0.75, 1.375) and (0.75, 1.375). Pairs 6-7 and 8-9 repeat the x values of pairs
        // 0-1 and 2-3 with y raised by 0.25.
        golemCharmOffsets = new[] {
            new Vector2(-0.75f, 1.375f),
            new Vector2(0.75f, 1.375f),
            new Vector2(-1.125f, 0.9375f),
            new Vector2(1.125f, 0.9375f),
            new Vector2(-0.875f, 0.375f),
            new Vector2(0.875f, 0.375f),
            new Vector2(-0.75f, 1.625f),
            new Vector2(0.75f, 1.625f),
            new Vector2(-1.125f, 1.1875f),
            new Vector2(1.125f, 1.1875f)
        };
        // Commands: each string is the full signature that both sides use to identify the call, so
        // it must match the declared method exactly. The true argument requires the sending client
        // to have authority over this object before the server runs the command.
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdAddOrphanedStatusInstance(System.String)", InvokeUserCode_CmdAddOrphanedStatusInstance__String, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdFallingDamage(System.Single)", InvokeUserCode_CmdFallingDamage__Single, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdApplySystemDamage(System.Single)", InvokeUserCode_CmdApplySystemDamage__Single, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdRevive(System.Single)", InvokeUserCode_CmdRevive__Single, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdStartHitFeedback(System.Int32,System.Single)", InvokeUserCode_CmdStartHitFeedback__Int32__Single, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSetPositionForSnare(UnityEngine.Vector3)", InvokeUserCode_CmdSetPositionForSnare__Vector3, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSetMoney(System.Int32)", InvokeUserCode_CmdSetMoney__Int32, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdAddMoney(System.Int32)", InvokeUserCode_CmdAddMoney__Int32, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSubMoney(System.Int32)", InvokeUserCode_CmdSubMoney__Int32, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdGiveMoney(UnitAvatar,System.Int32)", InvokeUserCode_CmdGiveMoney__UnitAvatar__Int32, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdHeal(System.Single)", InvokeUserCode_CmdHeal__Single, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSetHP(System.Single)", InvokeUserCode_CmdSetHP__Single, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSellToShopInTempStorage(UnitAvatar,GridInventory,System.Int32)", InvokeUserCode_CmdSellToShopInTempStorage__UnitAvatar__GridInventory__Int32, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSellToShop(UnitAvatar,GridInventory,System.SByte,System.SByte)", InvokeUserCode_CmdSellToShop__UnitAvatar__GridInventory__SByte__SByte, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdBuyFromShop(UnitAvatar,GridInventory,System.SByte,System.SByte,System.SByte,System.SByte)", InvokeUserCode_CmdBuyFromShop__UnitAvatar__GridInventory__SByte__SByte__SByte__SByte, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdStartBattle()", InvokeUserCode_CmdStartBattle, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdStopBattle()", InvokeUserCode_CmdStopBattle, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdSetDungeonEnvironment(System.String,System.Int32)", InvokeUserCode_CmdSetDungeonEnvironment__String__Int32, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdReceivePotionDrinkEvent(PotionEffect)", InvokeUserCode_CmdReceivePotionDrinkEvent__PotionEffect, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdAcquireItemFromSafe(Safe,System.SByte,System.SByte)", InvokeUserCode_CmdAcquireItemFromSafe__Safe__SByte__SByte, true);
        RemoteProcedureCalls.RegisterCommand(typeof(UnitAvatar), "System.Void UnitAvatar::CmdAcquireAllItemFromSafe(Safe)", InvokeUserCode_CmdAcquireAllItemFromSafe__Safe, true);
        // Client RPCs are registered the same way but take no authority flag, since they go from
        // the server to clients.
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcDodgeInvincibleFeedback(UnityEngine.Vector3,System.Single)", InvokeUserCode_RpcDodgeInvincibleFeedback__Vector3__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcGuardFx(UnityEngine.Vector3,System.Single)", InvokeUserCode_RpcGuardFx__Vector3__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcPerfectGuardFx(UnityEngine.Vector3,System.Single)", InvokeUserCode_RpcPerfectGuardFx__Vector3__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcApplyDamage(DamageData)", InvokeUserCode_RpcApplyDamage__DamageData);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcShowAllDamageParticles(DamageFeedback[])", InvokeUserCode_RpcShowAllDamageParticles__DamageFeedbackArray);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcShowDamageParticle(UnityEngine.Vector2,System.String,UnityEngine.Color,System.Int32,System.Boolean,UnitAvatar,UnitAvatar)", InvokeUserCode_RpcShowDamageParticle__Vector2__String__Color__Int32__Boolean__UnitAvatar__UnitAvatar);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcCreateParryFx(UnityEngine.Vector3,System.Single)", InvokeUserCode_RpcCreateParryFx__Vector3__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcCreateSuperArmorBreakFx(UnityEngine.Vector3,System.Single)", InvokeUserCode_RpcCreateSuperArmorBreakFx__Vector3__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcCreateAdditionalLifeFx()", InvokeUserCode_RpcCreateAdditionalLifeFx);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcDie()", InvokeUserCode_RpcDie);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcRevive()", InvokeUserCode_RpcRevive);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcCancelCurrentAction()", InvokeUserCode_RpcCancelCurrentAction);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcStartSnare()", InvokeUserCode_RpcStartSnare);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcSetAttackDash(UnityEngine.Vector3,EAttackDashCurveType,System.Single)", InvokeUserCode_RpcSetAttackDash__Vector3__EAttackDashCurveType__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcResetAttackDash()", InvokeUserCode_RpcResetAttackDash);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::RpcAcquireItemFromSafe(System.Int32,ItemAdditionCheckResult)", InvokeUserCode_RpcAcquireItemFromSafe__Int32__ItemAdditionCheckResult);
        // Target RPCs also use RegisterRpc. Their signature strings still include the
        // NetworkConnectionToClient parameter, even though the invokers do not read a connection
        // from the message.
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetKillUnit(Mirror.NetworkConnectionToClient,UnitKillData)", InvokeUserCode_TargetKillUnit__NetworkConnectionToClient__UnitKillData);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetSetPositionForSnare(Mirror.NetworkConnectionToClient,UnityEngine.Vector3)", InvokeUserCode_TargetSetPositionForSnare__NetworkConnectionToClient__Vector3);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetCreateEffectHUD(Mirror.NetworkConnectionToClient,System.String,System.String)", InvokeUserCode_TargetCreateEffectHUD__NetworkConnectionToClient__String__String);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetSetEffectHUDValue(Mirror.NetworkConnectionToClient,System.String,System.String)", InvokeUserCode_TargetSetEffectHUDValue__NetworkConnectionToClient__String__String);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetSetEffectHUDFillAmount(Mirror.NetworkConnectionToClient,System.String,System.Single)", InvokeUserCode_TargetSetEffectHUDFillAmount__NetworkConnectionToClient__String__Single);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetSetEffectHUDFlash(Mirror.NetworkConnectionToClient,System.String)", InvokeUserCode_TargetSetEffectHUDFlash__NetworkConnectionToClient__String);
        RemoteProcedureCalls.RegisterRpc(typeof(UnitAvatar), "System.Void UnitAvatar::TargetDestroyEffectHUD(Mirror.NetworkConnectionToClient,System.String)", InvokeUserCode_TargetDestroyEffectHUD__NetworkConnectionToClient__String);
    }
}
