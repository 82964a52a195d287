/*
 * Asset holding a grassland theme's floor, road, water and wall tiles, created from the asset
 * menu.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New Theme", menuName = "GrasslandTheme")]
public class GrasslandFloorTheme : ScriptableObject
{
    public TileBase floorTile;
    public TileBase roadTile;
    public TileBase waterTile;
    public TileBase wallTile;
}
