/*
 * Holds per-room options for a grassland chunk (monster spawning, faction, icon path, teleport
 * offset, open sides) under the same names that ImportFromXml reads as XML attributes.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GrasslandFloorEditor_Chunk : MonoBehaviour
{
    public bool spawnMonster = false;
    public float monsterCountAmplitude = 1f;

    public Faction mainFaction;
    public string roomIconPath = "";
    public Vector2 teleportablePositionOffset = Vector2.one * 10f;
    
    public bool wayUp = false;
    public bool wayDown = false;
    public bool wayLeft = false;
    public bool wayRight = false;
    
    /// <summary>
    /// Draws a red 1 x 0.5 box at the chunk position plus teleportablePositionOffset.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(this.transform.position + (Vector3)teleportablePositionOffset, new Vector2(1f,.5f));
    }
}
