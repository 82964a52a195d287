/*
 * Checks, for four room types, that the generator's per-doorway lookups agree by index. The
 * doorway count must equal the room's perimeter in cells. Each doorway's side must match across
 * three separate lookups. Its six tiles must sit on that side's edge row or column, inside the
 * cell it leads to, and that cell must lie just outside the room. The index one past the last
 * doorway must yield no side.
 */
using UnityEngine;
using Xunit;

public class GridDungeonGeneratorTests
{
    // The passage tables are paired by index: each doorway's side, its tiles, its default area and the
    // neighbouring cell it opens into must all describe the same doorway.
    [Theory]
    [InlineData(EGridRoomType.ONE)]
    [InlineData(EGridRoomType.TWO_H)]
    [InlineData(EGridRoomType.TWO_V)]
    [InlineData(EGridRoomType.FOUR)]
    public void PassageTablesAgreeForEveryDoorway(EGridRoomType type)
    {
        Vector2Int cells = GridDungeonGenerator.GetSizeFromType(type);
        Vector2Int tiles = GridDungeonGenerator.GetTileSizeFromType(type);
        int count = GridDungeonGenerator.GetPassageCount(type);
        // There is one doorway per cell edge along the perimeter, so a room 2 cells wide and 1
        // high would have 2*(2+1) = 6.
        Assert.Equal(2 * (cells.x + cells.y), count);

        for (int i = 0; i < count; i++)
        {
            EGridRoomPassageDir dir = GridDungeonGenerator.GetPassageDir(type, i);
            Vector2Int[] doorway = GridDungeonGenerator.GetPassageTileIdx(type, i, out var tileDir);
            GridDungeonGenerator.GetDefaultPassageArea(type, i, out var areaDir);
            Assert.Equal(dir, tileDir);
            Assert.Equal(dir, areaDir);
            Assert.Equal(6, doorway.Length);

            Vector2Int next = GridDungeonGenerator.GetConnectedPosition(type, i);
            foreach (Vector2Int t in doorway)
            {
                switch (dir)
                {
                    // A tile's coordinate along the wall, divided by the tiles per cell, gives the
                    // cell it falls in. That must be the cell the doorway opens into. For example,
                    // with L tiles per cell, tile x = L+2 lies in column 1.
                    case EGridRoomPassageDir.Up: Assert.Equal(tiles.y - 1, t.y); Assert.Equal(next.x, t.x / GridDungeonGenerator.TileLengthX); break;
                    case EGridRoomPassageDir.Down: Assert.Equal(0, t.y); Assert.Equal(next.x, t.x / GridDungeonGenerator.TileLengthX); break;
                    case EGridRoomPassageDir.Right: Assert.Equal(tiles.x - 1, t.x); Assert.Equal(next.y, t.y / GridDungeonGenerator.TileLengthY); break;
                    case EGridRoomPassageDir.Left: Assert.Equal(0, t.x); Assert.Equal(next.y, t.y / GridDungeonGenerator.TileLengthY); break;
                    default: Assert.Fail($"{type} passage {i} has no side"); break;
                }
            }
            // The neighbour lies one step past the room's cell bounds on the doorway's side: row
            // cells.y above, row -1 below, and likewise cells.x and -1 for columns.
            switch (dir)
            {
                case EGridRoomPassageDir.Up: Assert.Equal(cells.y, next.y); break;
                case EGridRoomPassageDir.Down: Assert.Equal(-1, next.y); break;
                case EGridRoomPassageDir.Right: Assert.Equal(cells.x, next.x); break;
                case EGridRoomPassageDir.Left: Assert.Equal(-1, next.x); break;
            }
            // A doorway connects only to one facing the opposite way, so the connectable side must
            // equal the reverse side.
            Assert.Equal(GridDungeonGenerator.GetReverse(dir), GridDungeonGenerator.GetConnectableDir(dir));
        }
        // Index count is one past the table, and the lookup must answer None rather than a side.
        Assert.Equal(EGridRoomPassageDir.None, GridDungeonGenerator.GetPassageDir(type, count));
    }
}
