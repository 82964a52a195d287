using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A wall tile and the roof tile drawn over it, plus the variants used where a wall hides a secret
/// room.
/// </summary>
[CreateAssetMenu(fileName = "New Wall Roof Tile", menuName = "Tile/Wall Roof Tile")]
public class WallRoofTileEntity : ScriptableObject
{
    public int id;
    public TileBase wallTile;
    public TileBase roofTile;

    [Header("Hidden Room")]
    public TileBase hiddenWallTile;
    public TileBase hiddenRoofTile;
}
