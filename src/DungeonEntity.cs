/*
 * Asset, created from the Dungeon menu entry, that holds a dungeon's default faction relation,
 * localized name, player zero position and stage definitions.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Dungeon", menuName = "Dungeon")]
public class DungeonEntity: ScriptableObject
{
    public FactionRelationEntity defaultRelation; 
    public LocalizedString aName = new LocalizedString("Dungeon_AAA_Name"); 
    public float playerZeroPosition = -250; 
    public List<StageEntity> stageDefinitions = new List<StageEntity>(); 
}
