/*
 * Theme asset that maps the integer tile ids used for layouts to tile assets and back, and
 * supplies a default id for empty cells. GetTileFromId and GetTileId are inverses over ids 0 to 10
 * when the eleven tiles are distinct.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New Theme", menuName = "Theme")]
public class GridDungeonTheme : ScriptableObject
{
    public enum DefaultTileType
    {
        Floor = 0,      // 바닥
        Hole = 1,       // 구멍
        Wall1 = 2,
        Wall2 = 3,
        Wall3 = 4,
    }

    /// <summary>
    /// Cast to int by GetDefaultTileIdWhenEmpty; the enum values 0 to 4 are the ids GetTileFromId
    /// uses.
    /// </summary>
    public DefaultTileType defaultTileWhenEmpty;

    public TileBase floorTile;              // 0
    public TileBase pitTile;                // 1

    public TileBase wallTile1;              // 2
    /// <summary>
    /// Roof tiles have no id, so neither lookup returns or recognises them.
    /// </summary>
    public TileBase roofTile1;
    public TileBase wallTile2;              // 3
    public TileBase roofTile2;
    public TileBase wallTile3;              // 4
    public TileBase roofTile3;

    public TileBase upperfloorTile1;        // 5
    public TileBase upperfloorTile2;        // 6
    public TileBase upperfloorTile3;        // 7
    public TileBase upperfloorTile4;        // 8
    public TileBase upperfloorTile5;        // 9
    public TileBase upperfloorTile6;        // 10

    public TileBase GetTileFromId(int id)
    {
        switch (id)
        {
            case 0: return floorTile;

            case 1: return pitTile;

            case 2: return wallTile1;

            case 3: return wallTile2;

            case 4: return wallTile3;

            case 5: return upperfloorTile1;

            case 6: return upperfloorTile2;

            case 7: return upperfloorTile3;

            case 8: return upperfloorTile4;

            case 9: return upperfloorTile5;

            case 10: return upperfloorTile6;
        }
        return null;
    }

    /// <summary>
    /// Checks run in id order and the first match wins, so a tile assigned to two fields gets the
    /// lower id. A null argument matches the first unassigned field.
    /// </summary>
    public int GetTileId(TileBase tile)
    {
        if (tile == floorTile) return 0;

        if (tile == pitTile) return 1;

        if (tile == wallTile1) return 2;

        if (tile == wallTile2) return 3;

        if (tile == wallTile3) return 4;

        if (tile == upperfloorTile1) return 5;

        if (tile == upperfloorTile2) return 6;

        if (tile == upperfloorTile3) return 7;

        if (tile == upperfloorTile4) return 8;

        if (tile == upperfloorTile5) return 9;

        if (tile == upperfloorTile6) return 10;

        // Returned when nothing matches; it lies outside 0 to 10, so GetTileFromId gives null for
        // it.
        return -999999;
    }

    public int GetDefaultTileIdWhenEmpty()
    {
        return (int)defaultTileWhenEmpty;
    }
}
