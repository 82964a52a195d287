/*
 * Manages a rotatable tablet that sits in one cell of a GridInventory and changes the numeric
 * effect tables of the cells around it. ParseQuery turns a text query into a list of grid cells,
 * each paired with a value token. The cells are relative to the tablet's cell (xIdx, yIdx) and
 * turned by its quarter-turn rotation. ApplyEffect first checks the cells from conditionQuery
 * against the inventory's items. If every check passes, it records each effect from query in
 * EffectRange and adds it into the inventory's level, disable, ignore-criteria and multiply
 * dictionaries. RemoveEffect subtracts exactly what EffectRange holds, and IsApplied keeps the two
 * calls paired. The synced fields use Mirror's dirty-bit serialization, and each bit must match
 * between setter, writer and reader.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class StoneTablet : NetworkBehaviour {

  /// <summary>
  /// Number of quarter turns, kept in 0..3 by Rotate. In ParseQuery, each step turns a relative
  /// direction so that up becomes left, left becomes down, down becomes right and right becomes up.
  /// Any value outside 0..3 makes the rotation-dependent keywords add no cells. Write it through
  /// Networkrotation so that dirty bit 1 is set.
  /// </summary>
  [SyncVar] public int rotation;
  /// <summary>
  /// When false, Rotate returns before changing rotation or notifying the inventory.
  /// </summary>
  public bool isRotatable = true;
  public bool includeConditionCriteriaToMinMaxGrid;
  /// <summary>
  /// Lines in the same format as query, but their values are read as criteria (ITEM, CHARM,
  /// PLACED). If no line has a recognised keyword, for example when the text is empty, ApplyEffect
  /// applies the effects with no check at all.
  /// </summary>
  [TextArea] public string conditionQuery = "";
  /// <summary>
  /// Newline-separated lines, each "KEYWORD value" with a single space; IDX and RIDX take "KEYWORD
  /// index value". Each value is decoded by AdditionEffectData: "5", "-2", "X", "IGNORECRITERIA" or
  /// "MUL/3".
  /// </summary>
  [TextArea] public string query = "";

  [Header("Inventory")]
  [SyncVar] public sbyte xIdx;
  /// <summary>
  /// Row of the tablet's own cell. It plays the same part as xIdx for the vertical axis.
  /// </summary>
  [SyncVar] public sbyte yIdx;
  [SyncVar] public int entityID;
  [SyncVar] public int instanceID;
  /// <summary>
  /// Mirror sends this reference as a network identity rather than as an object. It should be read
  /// and written through NetworkInventory so that the stored id and dirty bit 32 stay consistent.
  /// </summary>
  [SyncVar]
  public GridInventory Inventory;
  /// <summary>
  /// Holds the network id and component index from which the Inventory reference is rebuilt after
  /// deserialization.
  /// </summary>
  protected NetworkBehaviourSyncVar ___InventoryNetId;
  public GridInventory NetworkInventory {
    get {
      // Resolves the stored id into the component, caching it in Inventory, so clients get the
      // live object once it has spawned.
      return base.GetSyncVarNetworkBehaviour(___InventoryNetId, ref Inventory);
    }
    [param: In]
    set {
      // Bit 32 here must match the bit tested for the inventory in SerializeSyncVars and
      // DeserializeSyncVars. If they differ, the inventory reference stops syncing or the stream
      // gets out of order.
      base.GeneratedSyncVarSetter_NetworkBehaviour(value, ref Inventory, 32uL, null, ref ___InventoryNetId);
    }
  }
  /// <summary>
  /// Forwards to the connected inventory, so it needs Connect to have run first; a null inventory
  /// throws here.
  /// </summary>
  public UnitAvatar Avatar {
    get {
      return NetworkInventory.UnitAvatar;
    }
  }

  [Serializable]
  public struct HumanReadableAddition {
    public string areaName;
    public string criteria;
    /// <summary>
    /// The value token arrives as addition and is stored in the criteria field.
    /// </summary>
    public HumanReadableAddition(string areaName, string addition) {
      this.areaName = areaName;
      this.criteria = addition;
    }
  }
  [Serializable]
  public struct AdditionMetadata {
    public ItemPosition position;
    public string value;

    public AdditionMetadata(ItemPosition position, string value) {
      this.position = position;
      this.value = value;
    }
  }

  [Serializable]
  public struct AdditionCriteriaData {
    public ItemPosition position;
    public CriteriaType effectType;

    /// <summary>
    /// Decodes the value token by exact, case-sensitive comparison, so "item" or "ITEM\r" falls
    /// through to None.
    /// </summary>
    public AdditionCriteriaData(AdditionMetadata metadata) {
      position = metadata.position;
      if(metadata.value == "ITEM") {
        effectType = CriteriaType.AnyItem;
        return;
      }
      if(metadata.value == "CHARM") {
        effectType = CriteriaType.OnlyCharm;
        return;
      }
      // PLACED checks the tablet's own position rather than the contents of the cell; ApplyEffect
      // handles it separately.
      if(metadata.value == "PLACED") {
        effectType = CriteriaType.Placed;
        return;
      }
      // Any other token becomes None. ApplyEffect counts a None criterion as both a normal hit and
      // a place hit.
      effectType = CriteriaType.None;
    }
  }

  [Serializable]
  public struct AdditionEffectData {

    public ItemPosition position;
    public EffectType effectType;
    public int levelParam;

    public AdditionEffectData(AdditionMetadata metadata) {

      position = metadata.position;
      // Set before any early return because every field of a struct must be assigned in its
      // constructor. Every branch except the numeric ones keeps levelParam at 0.
      levelParam = 0;
      // Integers are tried first, so "5" gives IncreaseConstLevel 5 and "-2" gives -2. A numeric
      // token therefore never reaches the later string checks.
      if(int.TryParse(metadata.value, out int intResult)) {
        effectType = EffectType.IncreaseConstLevel;
        levelParam = intResult;
        return;
      }
      // Each "X" entry adds one to the cell's disable counter, so two tablets disabling the same
      // cell give 2, and removing one leaves 1.
      if(metadata.value == "X") {
        effectType = EffectType.Disable;
        return;
      }
      // Raises the cell's ignore-criteria counter in the same counted way as Disable.
      if(metadata.value == "IGNORECRITERIA") {
        effectType = EffectType.IgnoreCriteria;
        return;
      }


      // Assigned before the split so the struct is fully set on the paths that fall through
      // without a match.
      effectType = EffectType.None;
      string[] context = metadata.value.Split('/');
      // Only an exact two-part "MUL/n" with an integer n matches: "MUL/3" gives MultiplyConstLevel
      // 3. "MUL/x" and "MUL/2/3" stay None.
      if(context.Length == 2) {
        if(context[0] == "MUL" && int.TryParse(context[1], out intResult)) {
          effectType = EffectType.MultiplyConstLevel;
          levelParam = intResult;
          return;
        }

        effectType = EffectType.None;
      }
    }
  }

  [Serializable]
  public class CriteriaHistory {
    public bool hit;
    public bool hitPlaced;
    public AdditionCriteriaData criteria;
  }

  [Serializable]
  public class CharmIncreaseHistory {
    public Charm_Basic charm;
    public AdditionEffectData effect;
  }
  public enum CriteriaType {
    /// <summary>
    /// None is the fallback for unrecognised tokens and passes both checks in ApplyEffect.
    /// </summary>
    None = 0,
    AnyItem,
    OnlyCharm,
    Placed
  }
  public enum EffectType {
    /// <summary>
    /// None is skipped by both switch statements in ApplyEffect and RemoveEffect, so such entries
    /// sit in EffectRange without changing the inventory.
    /// </summary>
    None = 0,
    IncreaseConstLevel,
    Disable,
    IgnoreCriteria,
    MultiplyConstLevel
  }
  public readonly SyncList<AdditionCriteriaData> CriteriaRange = new SyncList<AdditionCriteriaData>();
  /// <summary>
  /// Every effect entry ApplyEffect added to the inventory since the last RemoveEffect, in order.
  /// RemoveEffect undoes the stored positions rather than re-parsing, so later changes to rotation,
  /// xIdx, yIdx or query do not upset removal.
  /// </summary>
  public readonly SyncList<AdditionEffectData> EffectRange = new SyncList<AdditionEffectData>();

  /// <summary>
  /// Rebuilt on each ApplyEffect call, one entry per condition cell, whether or not the conditions
  /// end up met.
  /// </summary>
  public readonly SyncList<CriteriaHistory> Criterias = new SyncList<CriteriaHistory>();
  public readonly SyncList<CharmIncreaseHistory> Increased = new SyncList<CharmIncreaseHistory>();

  /// <summary>
  /// Only stores the inventory reference; nothing is applied. xIdx, yIdx and rotation should be set
  /// before ApplyEffect runs against this inventory.
  /// </summary>
  public void Connect(GridInventory inventory) {
    NetworkInventory = inventory;
  }

  /// <summary>
  /// Undoes the effects while NetworkInventory still points at the inventory they were added to.
  /// The reference is not cleared here, so any code that clears it must run after this call.
  /// </summary>
  public void Disconnect() {
    if(IsApplied)
      RemoveEffect();
  }

  [SyncVar]
  public bool IsApplied;

  [Server]
  public void ApplyEffect() {
    if(!NetworkServer.active) {
      Debug.LogWarning("[Server] function 'System.Void StoneTablet::ApplyEffect()' called when server was not active");
      return;
    }
    // Without this guard a second call would add every effect again and append duplicates to
    // EffectRange. One later RemoveEffect would then subtract both sets.
    if(IsApplied)
      return;

    // Only the condition record is reset; EffectRange is emptied by RemoveEffect, which must have
    // run before a new apply.
    Criterias.Clear();
    // Starts true and is combined with AND, so a single failed cell check blocks the effects.
    bool isCriteriaMatched = true;
    // Tracks whether any PLACED criterion exists; without one, the place test is skipped entirely.
    bool isPlaceCriteriaIncluded = false;
    // Starts false and is combined with OR, so any one place hit is enough.
    bool isPlaceCriteriaMatched = false;
    // Condition cells are resolved from the tablet's current cell and rotation, the same way the
    // effect cells are. The readable labels are not used here.
    List<AdditionMetadata> conditionContexts = StoneTablet.ParseQuery(
      conditionQuery, NetworkInventory.Width, NetworkInventory.Height,
      NetworkInventory.CurrentInventoryStorage, new ItemPosition(xIdx, yIdx), rotation, out List<HumanReadableAddition> conditionHumanReadableContexts);
    foreach(var metadata in conditionContexts) {
      var output = metadata;
      var criteria = new AdditionCriteriaData(output);
      bool currentCriteria;
      bool placeCriteria;
      switch(criteria.effectType) {
        case CriteriaType.AnyItem:
          // A cell counts as filled when FindItem returns an item there; coordinates off the grid
          // are passed through as they are.
          currentCriteria = NetworkInventory.FindItem(output.position.x, output.position.y) != null;
          placeCriteria = false;
          break;
        case CriteriaType.OnlyCharm:
          var item = NetworkInventory.FindItem(output.position.x, output.position.y);
          // Needs an item in the cell whose entity type is Charm; an empty cell fails.
          currentCriteria = item != null && item.Entity.type == EItemType.Charm;
          placeCriteria = false;
          break;
        case CriteriaType.Placed:
          // PLACED never fails the AND check; it only feeds the OR place test. It hits when the
          // parsed cell is the tablet's own cell, which is always true for "O PLACED".
          currentCriteria = true;
          isPlaceCriteriaIncluded = true;
          placeCriteria = (xIdx == output.position.x) && (yIdx == output.position.y);
          break;
        default:
          // An unrecognised token passes both checks. If it appears alongside a PLACED line, it
          // satisfies the place test by itself.
          currentCriteria = true;
          placeCriteria = true;
          break;
      }
      isCriteriaMatched &= currentCriteria;
      isPlaceCriteriaMatched |= placeCriteria;
      Criterias.Add(new CriteriaHistory{
        criteria = criteria,
        hit = currentCriteria,
        hitPlaced = placeCriteria,
      });
    }
    // Effects apply when there are no condition lines, or when all cell checks pass and either
    // some place check hit or there was no PLACED line. For example, with "LEFT ITEM" and "RIGHT
    // CHARM", both neighbours must hold the right items, and no place test is made.
    if(conditionContexts.Count == 0 || 
      (isCriteriaMatched && (isPlaceCriteriaMatched || !isPlaceCriteriaIncluded))) {
      // Effect cells are parsed from the tablet's present position and rotation at apply time. The
      // result is stored in EffectRange, so removal does not depend on these values later.
      var metadatas = StoneTablet.ParseQuery(
        query, NetworkInventory.Width, NetworkInventory.Height,
        NetworkInventory.CurrentInventoryStorage, new ItemPosition(xIdx, yIdx), rotation, out List<HumanReadableAddition> humanReadableContexts);
      foreach(var metadata in metadatas) {
        var output = new AdditionEffectData(metadata);
        // Recorded before the switch, including None entries, so that EffectRange mirrors the loop
        // order exactly for RemoveEffect.
        EffectRange.Add(output);
        switch(output.effectType) {
          case EffectType.IncreaseConstLevel:
            int levelAdd = 0;
            // A cell with no entry yet starts from 0. For example, levelParam 5 on a new cell
            // stores 5, and a second tablet with 3 makes it 8.
            if(NetworkInventory.levelMatrix.TryGetValue(output.position, out int val)) {
              levelAdd = val;
            }
            levelAdd += output.levelParam;
            NetworkInventory.levelMatrix[output.position] = levelAdd;
            break;
          case EffectType.Disable:
            int disableCount = 0;
            // A missing cell starts at 0, so the first Disable on a cell stores 1.
            if(NetworkInventory.disableMatrix.TryGetValue(output.position, out var valueRef)) {
              disableCount = valueRef;
            }
            disableCount++;
            NetworkInventory.disableMatrix[output.position] = disableCount;
            break;
          case EffectType.IgnoreCriteria:
            int ignoreCount = 0;
            // Counted in the same way as Disable, so overlapping tablets stack and can be removed
            // one at a time.
            if(NetworkInventory.ignoreCriteriaMatrix.TryGetValue(output.position, out var ignoreRef)) {
              ignoreCount = ignoreRef;
            }
            ignoreCount++;
            NetworkInventory.ignoreCriteriaMatrix[output.position] = ignoreCount;
            break;
          // Multiply values from several tablets are added together, not multiplied: MUL/2 and
          // MUL/3 on one cell store 5 in multiplyLevelMatrix.
          case EffectType.MultiplyConstLevel:
            int levelMul = 0;
            if(NetworkInventory.multiplyLevelMatrix.TryGetValue(output.position, out int multiplyValue)) {
              levelMul = multiplyValue;
            }
            levelMul += output.levelParam;
            NetworkInventory.multiplyLevelMatrix[output.position] = levelMul;
            break;
        }
      }

      // Set only inside the success branch. The Network setter is used so that dirty bit 64 is
      // marked; writing the field directly would not reach clients.
      NetworkIsApplied = true;
    }
  }

  [Server]
  public void RemoveEffect() {
    if(!NetworkServer.active) {
      Debug.LogWarning("[Server] function 'System.Void StoneTablet::RemoveEffect()' called when server was not active");
      return;
    }
    // Without this guard, a call after a failed or missing apply would run over an empty or stale
    // EffectRange and could flip IsApplied for nothing.
    if(!IsApplied)
      return;
    // Uses the stored positions and parameters, so a tablet that was moved or rotated after
    // applying still removes from the cells it changed.
    foreach(var output in EffectRange) {
      switch(output.effectType) {
        case EffectType.IncreaseConstLevel:
          int levelAdd = 0;
          // A missing key is treated as 0, so the subtraction would store a negative entry rather
          // than skip the cell.
          if(NetworkInventory.levelMatrix.TryGetValue(output.position, out int val)) {
            levelAdd = val;
          }
          // Exact inverse of the addition in ApplyEffect: 8 minus this tablet's 3 leaves 5 from
          // the other tablets.
          levelAdd -= output.levelParam;
          NetworkInventory.levelMatrix[output.position] = levelAdd;
          break;
        case EffectType.Disable:
          int disableCount = 0;
          if(NetworkInventory.disableMatrix.TryGetValue(output.position, out var valueRef)) {
            disableCount = valueRef;
          }
          // Decrementing rather than clearing keeps other tablets' disables on the same cell: a
          // count of 2 becomes 1.
          disableCount--;
          NetworkInventory.disableMatrix[output.position] = disableCount;
          break;
        case EffectType.IgnoreCriteria:
          int ignoreCount = 0;
          if(NetworkInventory.ignoreCriteriaMatrix.TryGetValue(output.position, out var ignoreRef)) {
            ignoreCount = ignoreRef;
          }
          ignoreCount--;
          NetworkInventory.ignoreCriteriaMatrix[output.position] = ignoreCount;
          break;
        case EffectType.MultiplyConstLevel:
          int levelMul = 0;
          if(NetworkInventory.multiplyLevelMatrix.TryGetValue(output.position, out int multiplyValue)) {
            levelMul = multiplyValue;
          }
          // Undoes the additive multiply sum: 5 minus this tablet's 3 leaves 2.
          levelMul -= output.levelParam;
          NetworkInventory.multiplyLevelMatrix[output.position] = levelMul;
          break;
      }
    }
    // All three lists are cleared after the loop so the next ApplyEffect starts with empty
    // records.
    Criterias.Clear();
    EffectRange.Clear();
    Increased.Clear();
    NetworkIsApplied = false;
  }

  /// <summary>
  /// Resolves a query into target cells. Each line gives one keyword and its value, and the cells
  /// are placed relative to originPos, turned by rotation, and bounded by width, height and
  /// storage. The readable list gets the rotated label of each line. Lines are processed in order
  /// and their results appended, so duplicate lines produce duplicate cells, which ApplyEffect then
  /// applies twice.
  /// </summary>
  public static List<AdditionMetadata> ParseQuery(string query, int width, int height, int storage, ItemPosition originPos, int rotation, out List<HumanReadableAddition> humanReadable) {
    humanReadable = new List<HumanReadableAddition>();
    List<AdditionMetadata> metadatas = new List<AdditionMetadata>();
    // Lines are split on '\n' only. An empty query yields one empty line, which matches no keyword
    // and gives an empty list.
    foreach(string querySplitAt in query.Split('\n')) {
      // Tokens are split on single spaces, so the value must sit at index 1 (index 2 for IDX and
      // RIDX). A recognised keyword with no value token throws when that index is read.
      string[] textMetadata = querySplitAt.Split(' ');
      // An unrecognised keyword, including an empty or blank line, adds nothing and parsing
      // continues with the next line.
      switch(textMetadata[0]) {
        case "O":

          // "O" targets the tablet's own cell and is the same at every rotation.
          metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y), textMetadata[1]));
          humanReadable.Add(new HumanReadableAddition("O", textMetadata[1]));
          break;
        case "IDX":
          // The index is absolute, not relative, so rotation and originPos do not affect it.
          // int.Parse throws on a non-numeric index.
          var result = GridInventory.IdxToPos(int.Parse(textMetadata[1]), width);
          metadatas.Add(new AdditionMetadata(new ItemPosition(result.x, result.y), textMetadata[2]));
          humanReadable.Add(new HumanReadableAddition($"IDX/{result.x},{result.y}", textMetadata[2]));
          break;
        case "RIDX":
          // Counts back from the last storage slot: with storage 10, "RIDX 0" resolves index 9 and
          // "RIDX 2" resolves index 7. Rotation does not affect it.
          var result2 = GridInventory.IdxToPos(storage - int.Parse(textMetadata[1]) - 1, width);
          metadatas.Add(new AdditionMetadata(new ItemPosition(result2.x, result2.y), textMetadata[2]));
          humanReadable.Add(new HumanReadableAddition($"IDX/{result2.x},{result2.y}", textMetadata[2]));
          break;
        // Single-cell steps are not clipped to the grid. With origin (2,3), "LEFT 5" gives (1,3)
        // at rotation 0 and (2,4) labelled DOWN at rotation 1, while origin x 0 at rotation 0
        // gives (-1,3).
        case "LEFT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFT", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWN", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHT", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UP", textMetadata[1]));
              break;
          }
          break;
        case "RIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHT", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UP", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFT", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWN", textMetadata[1]));
              break;
          }
          break;
        // Four cells away in the rotated up direction: origin (2,5) at rotation 0 gives (2,1), and
        // at rotation 1 gives (-2,5), which is off the grid.
        case "UPUPUPUP":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 4), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUPUPUP", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 4, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFTLEFTLEFT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 4), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWNDOWNDOWN", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 4, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHTRIGHTRIGHT", textMetadata[1]));
              break;
          }
          break;
        // Four cells in the rotated down direction, the opposite of UPUPUPUP at each rotation.
        case "DOWNDOWNDOWNDOWN":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 4), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWNDOWNDOWN", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 4, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHTRIGHTRIGHT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 4), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUPUPUP", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 4, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFTLEFTLEFT", textMetadata[1]));
              break;
          }
          break;
        // Three-cell step following the same rotation cycle as UP.
        case "UPUPUP":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 3), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUPUP", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 3, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFTLEFT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 3), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWNDOWN", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 3, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHTRIGHT", textMetadata[1]));
              break;
          }
          break;
        case "DOWNDOWNDOWN":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 3), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWNDOWN", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 3, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHTRIGHT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 3), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUPUP", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 3, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFTLEFT", textMetadata[1]));
              break;
          }
          break;
        // Two cells in the rotated right direction: origin (1,1) at rotation 1 gives (1,-1),
        // labelled UPUP.
        case "RIGHTRIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHT", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUP", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFT", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWN", textMetadata[1]));
              break;
          }
          break;
        // Three cells in the rotated right direction.
        case "RIGHTRIGHTRIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 3, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHTRIGHT", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 3), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUPUP", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 3, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFTLEFT", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 3), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWNDOWN", textMetadata[1]));
              break;

          }
          break;
        // Four cells in the rotated right direction.
        case "RIGHTRIGHTRIGHTRIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 4, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHTRIGHTRIGHT", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 4), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUPUPUP", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 4, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFTLEFTLEFT", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 4), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWNDOWNDOWN", textMetadata[1]));
              break;

          }
          break;
        // Reference cycle for all the single-direction keywords: rotation 0 up, 1 left, 2 down, 3
        // right.
        case "UP":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UP", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWN", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHT", textMetadata[1]));
              break;
          }
          break;
        // One cell in the rotated down direction.
        case "DOWN":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWN", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UP", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFT", textMetadata[1]));
              break;
          }
          break;
        // Every cell of the tablet's row except its own. Rotations 1 and 3 switch to the column.
        // With width 5 and origin x 2, the cells are x 0, 1, 3 and 4.
        case "HORIZONTAL":
          switch(rotation) {
            case 0:
            case 2:
              for(int x = 0; x < width; x++) {
                if(originPos.x != x)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("HORIZONTAL", textMetadata[1]));
              break;
            case 1:
            case 3:
              for(int y = 0; y < height; y++) {
                if(originPos.y != y)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("VERTICAL", textMetadata[1]));
              break;
          }
          break;
        // Every cell of the tablet's column except its own; at rotations 1 and 3 this becomes the
        // row.
        case "VERTICAL":
          switch(rotation) {
            case 0:
            case 2:
              for(int y = 0; y < height; y++) {
                if(originPos.y != y)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("VERTICAL", textMetadata[1]));
              break;
            case 1:
            case 3:
              for(int x = 0; x < width; x++) {
                if(originPos.x != x)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("HORIZONTAL", textMetadata[1]));
              break;
          }
          break;
        // A ray from the tablet to the grid edge, leaving out the tablet's own cell. With width 5
        // and origin x 2 at rotation 0, the cells are x 3 and 4; at rotation 2, x 0 and 1. An
        // origin on the edge gives no cells.
        case "X_PLUS":
          switch(rotation) {
            case 0:
              for(int x = originPos.x + 1; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_PLUS", textMetadata[1]));
              break;
            case 2:
              for(int x = 0; x < originPos.x; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_MINUS", textMetadata[1]));
              break;
            case 1:
              for(int y = 0; y < originPos.y; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_MINUS", textMetadata[1]));
              break;
            case 3:
              for(int y = originPos.y + 1; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_PLUS", textMetadata[1]));
              break;
          }
          break;
        // The opposite ray of X_PLUS for each rotation.
        case "X_MINUS":
          switch(rotation) {
            case 0:
              for(int x = 0; x < originPos.x; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_MINUS", textMetadata[1]));
              break;
            case 2:
              for(int x = originPos.x + 1; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_PLUS", textMetadata[1]));
              break;
            case 1:
              for(int y = originPos.y + 1; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_PLUS", textMetadata[1]));
              break;
            case 3:
              for(int y = 0; y < originPos.y; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_MINUS", textMetadata[1]));
              break;
          }
          break;
        // Ray in the rotated +y direction, clipped to height.
        case "Y_PLUS":
          switch(rotation) {
            case 0:
              for(int y = originPos.y + 1; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_PLUS", textMetadata[1]));
              break;
            case 2:
              for(int y = 0; y < originPos.y; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_MINUS", textMetadata[1]));
              break;
            case 1:
              for(int x = originPos.x + 1; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_PLUS", textMetadata[1]));
              break;
            case 3:
              for(int x = 0; x < originPos.x; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_MINUS", textMetadata[1]));
              break;
          }
          break;
        // Ray in the rotated -y direction, clipped at 0.
        case "Y_MINUS":
          switch(rotation) {
            case 0:
              for(int y = 0; y < originPos.y; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_MINUS", textMetadata[1]));
              break;
            case 2:
              for(int y = originPos.y + 1; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("Y_PLUS", textMetadata[1]));
              break;
            case 1:
              for(int x = 0; x < originPos.x; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_MINUS", textMetadata[1]));
              break;
            case 3:
              for(int x = originPos.x + 1; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, originPos.y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("X_PLUS", textMetadata[1]));
              break;
          }
          break;
        // A whole edge of the grid, independent of originPos. Rotation 0 is row 0, rotation 1 is
        // column 0, rotation 2 is the last storage slots, and rotation 3 is the last column.
        case "TOP":
          switch(rotation) {
            case 0:
              for(int x = 0; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, 0), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("TOP", textMetadata[1]));
              break;
            case 1:
              for(int y = 0; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(0, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFTEND", textMetadata[1]));
              break;
            case 2:
              for(int x = 0; x < width; x++) {
                // Takes the last width storage indices rather than row height-1, so a partly
                // filled last row is still covered. With storage 10 and width 4, the indices are
                // 9, 8, 7 and 6.
                var pos = GridInventory.IdxToPos(storage - x - 1, width);
                metadatas.Add(new AdditionMetadata(pos, textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("BOTTOM", textMetadata[1]));
              break;
            case 3:
              for(int y = 0; y < height; y++) {
                // Keeps only last-column cells whose flat index is below storage, so cells of a
                // partly filled last row are skipped.
                var idx = GridInventory.PosToIdx(width - 1, y, width);
                if(idx <= storage - 1)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(width - 1, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHTEND", textMetadata[1]));
              break;
          }
          break;
        // A diagonal ray from the cell next to the tablet to the grid edge. With origin (1,2) and
        // width 5 at rotation 0, the cells are (2,1) and (3,0), and the ray stops once y would go
        // below 0.
        case "RIGHT_RISING":

          switch(rotation) {
            case 0:
              for(int x = originPos.x + 1, y = originPos.y - 1; x < width && y >= 0; x++, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_RISING", textMetadata[1]));
              break;
            case 1:
              for(int x = originPos.x - 1, y = originPos.y - 1; x >= 0 && y >= 0; x--, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_RISING", textMetadata[1]));
              break;
            case 2:
              for(int x = originPos.x - 1, y = originPos.y + 1; x >= 0 && y < height; x--, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_FALLING", textMetadata[1]));
              break;
            case 3:
              for(int x = originPos.x + 1, y = originPos.y + 1; x < width && y < height; x++, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_FALLING", textMetadata[1]));
              break;
          }
          break;
        // A diagonal ray in the rotated down-right direction, clipped by both width and height.
        case "RIGHT_FALLING":
          switch(rotation) {
            case 0:
              for(int x = originPos.x + 1, y = originPos.y + 1; x < width && y < height; x++, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_FALLING", textMetadata[1]));
              break;
            case 1:
              for(int x = originPos.x + 1, y = originPos.y - 1; x < width && y >= 0; x++, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_RISING", textMetadata[1]));
              break;
            case 2:
              for(int x = originPos.x - 1, y = originPos.y - 1; x >= 0 && y >= 0; x--, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_RISING", textMetadata[1]));
              break;
            case 3:
              for(int x = originPos.x - 1, y = originPos.y + 1; x >= 0 && y < height; x--, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_FALLING", textMetadata[1]));
              break;
          }
          break;
        // A diagonal ray in the rotated up-left direction, stopping at x or y below 0.
        case "LEFT_RISING":
          switch(rotation) {
            case 0:
              for(int x = originPos.x - 1, y = originPos.y - 1; x >= 0 && y >= 0; x--, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_RISING", textMetadata[1]));
              break;
            case 1:
              for(int x = originPos.x - 1, y = originPos.y + 1; x >= 0 && y < height; x--, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_FALLING", textMetadata[1]));
              break;
            case 2:
              for(int x = originPos.x + 1, y = originPos.y + 1; x < width && y < height; x++, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_FALLING", textMetadata[1]));
              break;
            case 3:
              for(int x = originPos.x + 1, y = originPos.y - 1; x < width && y >= 0; x++, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_RISING", textMetadata[1]));
              break;
          }
          break;
        // A diagonal ray in the rotated down-left direction.
        case "LEFT_FALLING":

          switch(rotation) {
            case 0:
              for(int x = originPos.x - 1, y = originPos.y + 1; x >= 0 && y < height; x--, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_FALLING", textMetadata[1]));
              break;
            case 1:
              for(int x = originPos.x + 1, y = originPos.y + 1; x < width && y < height; x++, y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_FALLING", textMetadata[1]));
              break;
            case 2:
              for(int x = originPos.x + 1, y = originPos.y - 1; x < width && y >= 0; x++, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHT_RISING", textMetadata[1]));
              break;
            case 3:
              for(int x = originPos.x - 1, y = originPos.y - 1; x >= 0 && y >= 0; x--, y--) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFT_RISING", textMetadata[1]));
              break;
          }
          break;
        // The same four edges as TOP, in the order shifted by two rotations.
        case "BOTTOM":
          switch(rotation) {
            case 0:
              for(int x = 0; x < width; x++) {

                // Counted back from the last storage slot, as in TOP at rotation 2.
                var pos = GridInventory.IdxToPos(storage - x - 1, width);
                metadatas.Add(new AdditionMetadata(pos, textMetadata[1]));
              }

              humanReadable.Add(new HumanReadableAddition("BOTTOM", textMetadata[1]));
              break;
            case 1:
              for(int y = 0; y < height; y++) {
                // Filtered by storage, as in TOP at rotation 3.
                var idx = GridInventory.PosToIdx(width - 1, y, width);
                if(idx <= storage - 1)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(width - 1, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHTEND", textMetadata[1]));
              break;
            case 2:
              for(int x = 0; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, 0), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("TOP", textMetadata[1]));
              break;
            case 3:
              for(int y = 0; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(0, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFTEND", textMetadata[1]));
              break;
          }
          break;
        // Column 0 at rotation 0; the other rotations walk through the same four edges as TOP.
        case "LEFTEND":
          switch(rotation) {
            case 0:
              for(int y = 0; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(0, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFTEND", textMetadata[1]));
              break;
            case 1:
              for(int x = 0; x < width; x++) {

                var pos = GridInventory.IdxToPos(storage - x - 1, width);
                metadatas.Add(new AdditionMetadata(pos, textMetadata[1]));
              }

              humanReadable.Add(new HumanReadableAddition("BOTTOM", textMetadata[1]));
              break;
            case 2:
              for(int y = 0; y < height; y++) {
                var idx = GridInventory.PosToIdx(width - 1, y, width);
                if(idx <= storage - 1)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(width - 1, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHTEND", textMetadata[1]));
              break;
            case 3:
              for(int x = 0; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, 0), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("TOP", textMetadata[1]));
              break;
          }
          break;
        // The last column at rotation 0, limited to slots that exist within storage.
        case "RIGHTEND":
          switch(rotation) {
            case 0:
              for(int y = 0; y < height; y++) {
                var idx = GridInventory.PosToIdx(width - 1, y, width);
                if(idx <= storage - 1)
                  metadatas.Add(new AdditionMetadata(new ItemPosition(width - 1, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("RIGHTEND", textMetadata[1]));
              break;
            case 1:
              for(int x = 0; x < width; x++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, 0), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("TOP", textMetadata[1]));
              break;
            case 2:
              for(int y = 0; y < height; y++) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(0, y), textMetadata[1]));
              }
              humanReadable.Add(new HumanReadableAddition("LEFTEND", textMetadata[1]));
              break;
            case 3:
              for(int x = 0; x < width; x++) {
                var pos = GridInventory.IdxToPos(storage - x - 1, width);
                metadatas.Add(new AdditionMetadata(pos, textMetadata[1]));
              }

              humanReadable.Add(new HumanReadableAddition("BOTTOM", textMetadata[1]));
              break;
          }
          break;
        // A knight-move offset of one and two cells, turned with rotation and not clipped. With
        // origin (3,3), rotation 0 gives (2,1).
        case "KNIGHTUPLEFT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUPLEFT", textMetadata[1]));

              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTDOWNLEFT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTDOWNRIGHT", textMetadata[1]));

              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUPRIGHT", textMetadata[1]));

              break;
          }
          break;
        // A knight-move offset that is not clipped. At rotation 0, origin (3,3) gives (4,1).
        case "KNIGHTUPRIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUPRIGHT", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUP", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTLEFT", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTDOWN", textMetadata[1]));
              break;
          }
          break;
        // With origin (3,3), rotation 0 gives (2,5).
        case "KNIGHTDOWNLEFT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTDOWNLEFT", textMetadata[1]));

              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTDOWNRIGHT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUPRIGHT", textMetadata[1]));

              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUPLEFT", textMetadata[1]));

              break;
          }
          break;
        // With origin (3,3), rotation 0 gives (4,5).
        case "KNIGHTDOWNRIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTDOWNRIGHT", textMetadata[1]));

              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTRIGHT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTUP", textMetadata[1]));

              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("KNIGHTLEFT", textMetadata[1]));

              break;
          }
          break;
        // One diagonal neighbour, not clipped: origin (0,0) at rotation 0 gives (-1,-1).
        case "DIAUPLEFT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPLEFT", textMetadata[1]));

              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNLEFT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNRIGHT", textMetadata[1]));

              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPRIGHT", textMetadata[1]));

              break;
          }
          break;
        // The case labels are not in numeric order, but each rotation value still maps to exactly
        // one offset.
        case "DIADOWNLEFT":
          switch(rotation) {
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPLEFT", textMetadata[1]));

              break;
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNLEFT", textMetadata[1]));

              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNRIGHT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPRIGHT", textMetadata[1]));

              break;
          }
          break;
        // With origin (2,2), rotation 0 gives (3,1).
        case "DIAUPRIGHT":
          switch(rotation) {
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPLEFT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNLEFT", textMetadata[1]));

              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNRIGHT", textMetadata[1]));

              break;
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPRIGHT", textMetadata[1]));

              break;
          }
          break;
        // With origin (2,2), rotation 0 gives (3,3).
        case "DIADOWNRIGHT":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNRIGHT", textMetadata[1]));

              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPRIGHT", textMetadata[1]));

              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y - 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIAUPLEFT", textMetadata[1]));

              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 1, originPos.y + 1), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DIADOWNLEFT", textMetadata[1]));

              break;
          }
          break;
        // Two cells in the rotated up direction.
        case "UPUP":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUP", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWN", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHT", textMetadata[1]));
              break;
          }
          break;
        // Two cells in the rotated down direction.
        case "DOWNDOWN":
          switch(rotation) {
            case 0:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y + 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("DOWNDOWN", textMetadata[1]));
              break;
            case 1:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x + 2, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("RIGHTRIGHT", textMetadata[1]));
              break;
            case 2:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x, originPos.y - 2), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("UPUP", textMetadata[1]));
              break;
            case 3:
              metadatas.Add(new AdditionMetadata(new ItemPosition(originPos.x - 2, originPos.y), textMetadata[1]));
              humanReadable.Add(new HumanReadableAddition("LEFTLEFT", textMetadata[1]));
              break;
          }
          break;
        // Every grid cell within storage whose coordinates have the same parity as the tablet's,
        // except the tablet's own cell; rotation has no effect. With origin (1,2), cell (0,1) sums
        // to 4, which is even, so it is included, while (0,0) goes to CHECKERBOARD2.
        case "CHECKERBOARD":
          for(int x = 0; x < width; x++)
            for(int y = 0; y < height; y++) {
              if(originPos.x == x && originPos.y == y)
                continue;
              var idx = GridInventory.PosToIdx(x, y, width);
              if(idx <= storage - 1 && ((x + y + originPos.x + originPos.y) % 2 == 0)) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
                // One readable entry is added per matching cell, not one per line.
                humanReadable.Add(new HumanReadableAddition("CHECKERBOARD", textMetadata[1]));
              }
            }
          break;
        case "CHECKERBOARD2":
          for(int x = 0; x < width; x++)
            for(int y = 0; y < height; y++) {
              if(originPos.x == x && originPos.y == y)
                continue;
              var idx = GridInventory.PosToIdx(x, y, width);
              // The complementary pattern: cells whose parity differs from the tablet's, still
              // within storage.
              if(idx <= storage - 1 && ((x + y + originPos.x + originPos.y) % 2 == 1)) {
                metadatas.Add(new AdditionMetadata(new ItemPosition(x, y), textMetadata[1]));
                humanReadable.Add(new HumanReadableAddition("CHECKERBOARD", textMetadata[1]));
              }
            }
          break;
      }
    }
    // The list is in line order, and each line's cells are in their loop order.
    return metadatas;
  }

  /// <summary>
  /// Advances one quarter turn and wraps to 0 after 3. The applied effects stay on their old cells
  /// until RemoveEffect and ApplyEffect run again.
  /// </summary>
  public void Rotate() {
    if(!isRotatable)
      return;
    // The wrap is done as a second write: at rotation 3 it first stores 4, then 0. Both writes go
    // through the Network setter, so the dirty bit is set.
    Networkrotation = rotation + 1;
    if(rotation > 3) {
      Networkrotation = 0;
    }
    // Unity's implicit bool on the component is false for a missing or destroyed inventory, so no
    // notice is sent then.
    if(NetworkInventory)
      NetworkInventory.SendMessageTabletRotated(this, rotation);
  }

  #region Mirrored from NetworkBehaviour

  public StoneTablet() {
    // Registers each SyncList with Mirror so that changes to it are tracked and sent to clients.
    base.InitSyncObject(CriteriaRange);
    base.InitSyncObject(EffectRange);
    base.InitSyncObject(Criterias);
    base.InitSyncObject(Increased);
  }

  public override bool Weaved() {
    // Reports to Mirror that this behaviour's sync setup is in place.
    return true;
  }

  public int Networkrotation {
    get {
      return rotation;
    }
    [param: In]
    set {
      // Marks dirty bit 1 when the value changes.
      base.GeneratedSyncVarSetter(value, ref rotation, 1uL, null);
    }
  }

  public sbyte NetworkxIdx {
    get {
      return xIdx;
    }
    [param: In]
    set {
      // Dirty bit 2.
      base.GeneratedSyncVarSetter(value, ref xIdx, 2uL, null);
    }
  }

  public sbyte NetworkyIdx {
    get {
      return yIdx;
    }
    [param: In]
    set {
      // Dirty bit 4.
      base.GeneratedSyncVarSetter(value, ref yIdx, 4uL, null);
    }
  }

  public int NetworkentityID {
    get {
      return entityID;
    }
    [param: In]
    set {
      // Dirty bit 8.
      base.GeneratedSyncVarSetter(value, ref entityID, 8uL, null);
    }
  }

  public int NetworkinstanceID {
    get {
      return instanceID;
    }
    [param: In]
    set {
      // Dirty bit 16; bit 32 belongs to the inventory reference.
      base.GeneratedSyncVarSetter(value, ref instanceID, 16uL, null);
    }
  }

  public bool NetworkIsApplied {
    get {
      return IsApplied;
    }
    [param: In]
    set {
      // Dirty bit 64; ApplyEffect and RemoveEffect use this setter so clients see the state.
      base.GeneratedSyncVarSetter(value, ref IsApplied, 64uL, null);
    }
  }

  /// <summary>
  /// Writes the synced fields. The order and widths here must match DeserializeSyncVars exactly, or
  /// every later field is read wrongly.
  /// </summary>
  public override void SerializeSyncVars(NetworkWriter writer, bool forceAll) {
    base.SerializeSyncVars(writer, forceAll);
    // Full state, such as on first spawn, writes every field in declared order with no mask.
    if(forceAll) {
      writer.WriteInt(rotation);
      writer.WriteSByte(xIdx);
      writer.WriteSByte(yIdx);
      writer.WriteInt(entityID);
      writer.WriteInt(instanceID);
      writer.WriteNetworkBehaviour(NetworkInventory);
      writer.WriteBool(IsApplied);
      return;
    }
    // A delta writes the mask, then only the dirty fields. For example, if only rotation and
    // IsApplied changed, the mask is 65, followed by one int and one bool.
    writer.WriteULong(base.syncVarDirtyBits);
    if((base.syncVarDirtyBits & 1uL) != 0uL) {
      writer.WriteInt(rotation);
    }
    if((base.syncVarDirtyBits & 2uL) != 0uL) {
      writer.WriteSByte(xIdx);
    }
    if((base.syncVarDirtyBits & 4uL) != 0uL) {
      writer.WriteSByte(yIdx);
    }
    if((base.syncVarDirtyBits & 8uL) != 0uL) {
      writer.WriteInt(entityID);
    }
    if((base.syncVarDirtyBits & 16uL) != 0uL) {
      writer.WriteInt(instanceID);
    }
    if((base.syncVarDirtyBits & 32uL) != 0uL) {
      writer.WriteNetworkBehaviour(NetworkInventory);
    }
    if((base.syncVarDirtyBits & 64uL) != 0uL) {
      writer.WriteBool(IsApplied);
    }
  }

  /// <summary>
  /// Reads what SerializeSyncVars wrote, in the same order and with the same bits.
  /// </summary>
  public override void DeserializeSyncVars(NetworkReader reader, bool initialState) {
    base.DeserializeSyncVars(reader, initialState);
    // Mirrors the full-state branch: all seven fields, with no mask.
    if(initialState) {
      base.GeneratedSyncVarDeserialize(ref rotation, null, reader.ReadInt());
      base.GeneratedSyncVarDeserialize(ref xIdx, null, reader.ReadSByte());
      base.GeneratedSyncVarDeserialize(ref yIdx, null, reader.ReadSByte());
      base.GeneratedSyncVarDeserialize(ref entityID, null, reader.ReadInt());
      base.GeneratedSyncVarDeserialize(ref instanceID, null, reader.ReadInt());
      base.GeneratedSyncVarDeserialize_NetworkBehaviour(ref Inventory, null, reader, ref ___InventoryNetId);
      base.GeneratedSyncVarDeserialize(ref IsApplied, null, reader.ReadBool());
      return;
    }
    // Reads the mask from the delta; each set bit means that field's value follows in the stream.
    long num = (long)reader.ReadULong();
    if((num & 1L) != 0L) {
      base.GeneratedSyncVarDeserialize(ref rotation, null, reader.ReadInt());
    }
    if((num & 2L) != 0L) {
      base.GeneratedSyncVarDeserialize(ref xIdx, null, reader.ReadSByte());
    }
    if((num & 4L) != 0L) {
      base.GeneratedSyncVarDeserialize(ref yIdx, null, reader.ReadSByte());
    }
    if((num & 8L) != 0L) {
      base.GeneratedSyncVarDeserialize(ref entityID, null, reader.ReadInt());
    }
    if((num & 16L) != 0L) {
      base.GeneratedSyncVarDeserialize(ref instanceID, null, reader.ReadInt());
    }
    if((num & 32L) != 0L) {
      // Reads the inventory's id into ___InventoryNetId; the object itself is resolved later by
      // the NetworkInventory getter.
      base.GeneratedSyncVarDeserialize_NetworkBehaviour(ref Inventory, null, reader, ref ___InventoryNetId);
    }
    if((num & 64L) != 0L) {
      base.GeneratedSyncVarDeserialize(ref IsApplied, null, reader.ReadBool());
    }
  }

  #endregion
}
