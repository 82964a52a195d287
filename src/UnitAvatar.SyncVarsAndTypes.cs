/*
 * Reads a unit's networked state on the receiving side, and declares a few small nested types the
 * unit uses. DeserializeSyncVars first lets the base class take its share of the stream. It then
 * reads this class's 43 synchronized fields, either all at once for an initial snapshot or only
 * the ones flagged in a 64-bit change mask. Both paths use one fixed field order and fixed value
 * types, and the sender must have written the values the same way, or every later read is
 * misaligned. Some fields pass a change callback so other code can react when values such as
 * faction, stun state, money or leader arrive.
 */
using System;
using Mirror;
using UnityEngine;

public partial class UnitAvatar : CombatBehaviour, IRandomID
{
    /// <summary>
    /// One shield entry, marked Serializable so Unity can store its public fields and show them in
    /// the inspector. The Korean comments on its fields name the effect key, the current shield
    /// amount and the starting shield amount.
    /// </summary>
    [Serializable]
    public class ShieldData
    {
        public string key;// 효과 키
        public float shield; // 실드 수치
        public float maxShield; // 초기 실드 수치
    }

    /// <summary>
    /// Fills this unit's synchronized fields from a Mirror NetworkReader. A full snapshot, when
    /// initialState is true, reads every field in declaration order. A delta update reads a change
    /// mask first and then only the fields whose bit is set. Each read consumes bytes from the
    /// shared reader, so the type and position of every call here must match what was written.
    /// </summary>
    public override void DeserializeSyncVars(NetworkReader reader, bool initialState)
    {
        // The base class's values come before this class's in the stream, so they must be consumed
        // first; skipping or moving this call would make every read below start at the wrong byte.
        base.DeserializeSyncVars(reader, initialState);
        
        // A full snapshot has no change mask. All 43 values follow directly, so the branch returns
        // early and never reaches the mask read below.
        if (initialState)
        {
            // The first field read, which matches bit 0 of the delta mask further down; the n-th
            // read in this block matches bit n-1 there, so a field added or moved must change both
            // lists in step.
            base.GeneratedSyncVarDeserialize<int>(ref this.randomID, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<string>(ref this.defaultNameKey, (Action<string, string>) null, reader.ReadString());
            // Fields passed with a hook delegate instead of null get an Action taking the old and
            // the new value. This lets unit code respond to the change, for example updating the
            // health bar visibility; fields passed null only have their value replaced.
            base.GeneratedSyncVarDeserialize<int>(ref this.showHPBar, this._Mirror_SyncVarHookDelegate_showHPBar, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<float>(ref this.hp, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<int>(ref this.mp, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<int>(ref this.reservedMp, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<float>(ref this.maxHp, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.finalMaxHp, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.isHPCursed, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<int>(ref this.cursedMaxHp, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<int>(ref this.maxMp, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<int>(ref this.attack, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.additionalLife, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.additionalLifeUsed, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.canBeTarget, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<string>(ref this.faction, this._Mirror_SyncVarHookDelegate_faction, reader.ReadString());
            base.GeneratedSyncVarDeserialize<float>(ref this.remainingSuperArmor, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.InitializedMaxSuperArmor, this._Mirror_SyncVarHookDelegate_InitializedMaxSuperArmor, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<bool>(ref this.hitStuck, (Action<bool, bool>) null, reader.ReadBool());
            base.GeneratedSyncVarDeserialize<int>(ref this.currentHitStuckLevel, (Action<int, int>) null, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<float>(ref this.receivedDamage, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.receivedShieldDamage, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<bool>(ref this.IsDead, (Action<bool, bool>) null, reader.ReadBool());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.isInBattle, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.isCounterInvincibleApplied, this._Mirror_SyncVarHookDelegate_isCounterInvincibleApplied, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.parryInvincibleApplied, this._Mirror_SyncVarHookDelegate_parryInvincibleApplied, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<int>(ref this.currentMoney, this._Mirror_SyncVarHookDelegate_currentMoney, reader.ReadInt());
            base.GeneratedSyncVarDeserialize<bool>(ref this.isInStun, this._Mirror_SyncVarHookDelegate_isInStun, reader.ReadBool());
            base.GeneratedSyncVarDeserialize<bool>(ref this.isSnared, this._Mirror_SyncVarHookDelegate_isSnared, reader.ReadBool());
            base.GeneratedSyncVarDeserialize<float>(ref this.moveSpeed, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.moveSpeedMultiplier, this._Mirror_SyncVarHookDelegate_moveSpeedMultiplier, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.frostbiteMoveSpeedMultiplier, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.localMoveSpeedMultiplier, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.blockMoveByInput, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<bool>(ref this.isInputReceived, (Action<bool, bool>) null, reader.ReadBool());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.canMoveCount, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.CanRun, (Action<sbyte, sbyte>) null, reader.ReadSByte());
            base.GeneratedSyncVarDeserialize<bool>(ref this.isGuardEnabled, this._Mirror_SyncVarHookDelegate_isGuardEnabled, reader.ReadBool());
            base.GeneratedSyncVarDeserialize<float>(ref this.guardAngle, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<float>(ref this.guardAngleOffset, (Action<float, float>) null, reader.ReadFloat());
            base.GeneratedSyncVarDeserialize<Vector2>(ref this.currentLookingLocalPosition, (Action<Vector2, Vector2>) null, reader.ReadVector2());
            // Leader is a reference to another networked component, not a plain value. The helper
            // reads it from the reader and also fills ___LeaderNetId, so the reference field and
            // its stored id stay paired.
            base.GeneratedSyncVarDeserialize_NetworkBehaviour<UnitAvatar>(ref this.Leader, this._Mirror_SyncVarHookDelegate_Leader, reader, ref this.___LeaderNetId);
            base.GeneratedSyncVarDeserialize_NetworkBehaviour<UnitElemental_FlameGround>(ref this.flameGround, (Action<UnitElemental_FlameGround, UnitElemental_FlameGround>) null, reader, ref this.___flameGroundNetId);
            // This return keeps a snapshot from also reading a change mask that the snapshot does
            // not contain.
            return;
        }
        
        // The 64-bit mask has one bit per field in the same order as the snapshot block, bit 0 for
        // randomID up to bit 42 for flameGround. Only flagged fields have data in the stream. For
        // example, a mask of 9 (bits 0 and 3) reads an int into randomID and then a float into hp,
        // leaving every other field as it was. The cast to long keeps all 64 bits unchanged.
        long dirtyBits = (long) reader.ReadULong();
        // Each test isolates one power of two; the value after it is read only if that bit is set.
        // A clear bit leaves the field untouched and consumes no bytes.
        if ((dirtyBits & 1L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.randomID, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 2L) != 0L)
            base.GeneratedSyncVarDeserialize<string>(ref this.defaultNameKey, (Action<string, string>) null, reader.ReadString());
        if ((dirtyBits & 4L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.showHPBar, this._Mirror_SyncVarHookDelegate_showHPBar, reader.ReadInt());
        if ((dirtyBits & 8L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.hp, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 16L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.mp, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 32L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.reservedMp, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 64L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.maxHp, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 128L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.finalMaxHp, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 256L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.isHPCursed, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 512L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.cursedMaxHp, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 1024L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.maxMp, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 2048L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.attack, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 4096L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.additionalLife, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 8192L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.additionalLifeUsed, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 16384L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.canBeTarget, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        // Bit 15. Faction carries a hook, so a faction change delivered in a delta runs the same
        // callback as in a snapshot.
        if ((dirtyBits & 32768L) != 0L)
            base.GeneratedSyncVarDeserialize<string>(ref this.faction, this._Mirror_SyncVarHookDelegate_faction, reader.ReadString());
        if ((dirtyBits & 65536L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.remainingSuperArmor, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 131072L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.InitializedMaxSuperArmor, this._Mirror_SyncVarHookDelegate_InitializedMaxSuperArmor, reader.ReadFloat());
        if ((dirtyBits & 262144L) != 0L)
            base.GeneratedSyncVarDeserialize<bool>(ref this.hitStuck, (Action<bool, bool>) null, reader.ReadBool());
        if ((dirtyBits & 524288L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.currentHitStuckLevel, (Action<int, int>) null, reader.ReadInt());
        if ((dirtyBits & 1048576L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.receivedDamage, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 2097152L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.receivedShieldDamage, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 4194304L) != 0L)
            base.GeneratedSyncVarDeserialize<bool>(ref this.IsDead, (Action<bool, bool>) null, reader.ReadBool());
        if ((dirtyBits & 8388608L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.isInBattle, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 16777216L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.isCounterInvincibleApplied, this._Mirror_SyncVarHookDelegate_isCounterInvincibleApplied, reader.ReadSByte());
        if ((dirtyBits & 33554432L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.parryInvincibleApplied, this._Mirror_SyncVarHookDelegate_parryInvincibleApplied, reader.ReadSByte());
        if ((dirtyBits & 67108864L) != 0L)
            base.GeneratedSyncVarDeserialize<int>(ref this.currentMoney, this._Mirror_SyncVarHookDelegate_currentMoney, reader.ReadInt());
        if ((dirtyBits & 134217728L) != 0L)
            base.GeneratedSyncVarDeserialize<bool>(ref this.isInStun, this._Mirror_SyncVarHookDelegate_isInStun, reader.ReadBool());
        if ((dirtyBits & 268435456L) != 0L)
            base.GeneratedSyncVarDeserialize<bool>(ref this.isSnared, this._Mirror_SyncVarHookDelegate_isSnared, reader.ReadBool());
        if ((dirtyBits & 536870912L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.moveSpeed, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 1073741824L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.moveSpeedMultiplier, this._Mirror_SyncVarHookDelegate_moveSpeedMultiplier, reader.ReadFloat());
        // 2147483648 is 2^31 (bit 31), the first mask value too large for a signed int. The L
        // suffix and the long mask are needed for this bit and every higher one.
        if ((dirtyBits & 2147483648L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.frostbiteMoveSpeedMultiplier, (Action<float, float>) null, reader.ReadFloat());
        // Bit 32, outside the low 32 bits. Fields from here to flameGround are reachable only
        // because the mask is 64 bits wide.
        if ((dirtyBits & 4294967296L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.localMoveSpeedMultiplier, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 8589934592L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.blockMoveByInput, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 17179869184L) != 0L)
            base.GeneratedSyncVarDeserialize<bool>(ref this.isInputReceived, (Action<bool, bool>) null, reader.ReadBool());
        if ((dirtyBits & 34359738368L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.canMoveCount, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 68719476736L) != 0L)
            base.GeneratedSyncVarDeserialize<sbyte>(ref this.CanRun, (Action<sbyte, sbyte>) null, reader.ReadSByte());
        if ((dirtyBits & 137438953472L) != 0L)
            base.GeneratedSyncVarDeserialize<bool>(ref this.isGuardEnabled, this._Mirror_SyncVarHookDelegate_isGuardEnabled, reader.ReadBool());
        if ((dirtyBits & 274877906944L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.guardAngle, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 549755813888L) != 0L)
            base.GeneratedSyncVarDeserialize<float>(ref this.guardAngleOffset, (Action<float, float>) null, reader.ReadFloat());
        if ((dirtyBits & 1099511627776L) != 0L)
            base.GeneratedSyncVarDeserialize<Vector2>(ref this.currentLookingLocalPosition, (Action<Vector2, Vector2>) null, reader.ReadVector2());
        // Bit 41. The Leader reference is read the same way as in the snapshot, keeping
        // ___LeaderNetId in step with the reference.
        if ((dirtyBits & 2199023255552L) != 0L)
            base.GeneratedSyncVarDeserialize_NetworkBehaviour<UnitAvatar>(ref this.Leader, this._Mirror_SyncVarHookDelegate_Leader, reader, ref this.___LeaderNetId);
        // The last field is tested the other way round. If bit 42 (4398046511104, which is 2^42)
        // is clear, the method returns; otherwise it falls through and reads flameGround. Any
        // field added after flameGround needs this early return changed into an ordinary guarded
        // read.
        if ((dirtyBits & 4398046511104L) == 0L)
            return;
        // Reads flameGround the same way as Leader, filling ___flameGroundNetId along with the
        // reference, but with no change callback.
        base.GeneratedSyncVarDeserialize_NetworkBehaviour<UnitElemental_FlameGround>(ref this.flameGround, (Action<UnitElemental_FlameGround, UnitElemental_FlameGround>) null, reader, ref this.___flameGroundNetId);
    }

    /// <summary>
    /// Emoji choices with explicit integer values. If these values are stored or sent as numbers,
    /// the fixed assignments keep each name's number the same even when entries are reordered.
    /// </summary>
    public enum EEmoji
    {
        Surprise = 0,
        Question = 1,
        Talk = 2,
        ComicSweat = 3
    }

    /// <summary>
    /// One candidate starting item, with a numeric setting next to it. Marked Serializable so the
    /// pair can be edited in the Unity inspector, for example in a list.
    /// </summary>
    [Serializable]
    public class StartingItemData
    {
        public ItemEntity item;
        /// <summary>
        /// Range only turns the inspector field into a 0 to 1 slider, starting at 0.5; code that
        /// assigns the field directly is not limited by it.
        /// </summary>
        [Range(0f, 1f)] public float generate = 0.5f;
    }

    /// <summary>
    /// Function type that takes a damage amount and returns a float. Any method with that signature
    /// can be supplied where a value derived from the damage is needed.
    /// </summary>
    public delegate float CalculateDurabilityDamage(float damage);
}
