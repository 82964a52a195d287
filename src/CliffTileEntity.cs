using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Adds an asset-creation menu entry for pairing a tile with an id.
/// </summary>
[CreateAssetMenu(fileName = "New Cliff Tile", menuName = "Tile/Cliff Tile")]
public class CliffTileEntity : ScriptableObject
{
    /// <summary>
    /// 던전 씬에서 사용하게될 에셋과 일치하는 타일 id
    /// </summary>
    public int id;

    public TileBase tile;
}
