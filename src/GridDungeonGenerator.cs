/*
 * Geometry tables for dungeon rooms laid out on a grid, where each cell is TileLengthX by
 * TileLengthY tiles and a room covers one, two or four cells. GetSizeFromType gives a room's
 * footprint in cells and GetTileSizeFromType scales it to tiles. The passage lookups share one
 * index order per room type, running clockwise from the leftmost passage on the top side. For a
 * given type and index, GetPassageDir, GetConnectedPosition, GetPassageTileIdx and
 * GetDefaultPassageArea all describe the same doorway. Cell offsets count from the room's
 * lowest-x, lowest-y cell, and tile coordinates from its lowest-x, lowest-y tile; unknown types or
 * indices fall through to zero vectors, None, null or an empty rect.
 */
using UnityEngine;

using UnityEngine.Tilemaps;

/// <summary>
/// Holds no state: every member is a constant or a pure lookup, so the methods can be called in any
/// order and from anywhere.
/// </summary>
public static class GridDungeonGenerator
{
    /// <summary>
    /// Width in tiles of one grid cell. A two-wide room is 52 tiles across, and its second-cell
    /// passages sit 26 tiles right of the first cell's, so columns 10 to 15 become 36 to 41.
    /// </summary>
    public const int TileLengthX = 26;
    /// <summary>
    /// Height in tiles of one grid cell. Passages on the upper cell of a tall room are shifted up
    /// by 18, so rows 6 to 11 become 24 to 29.
    /// </summary>
    public const int TileLengthY = 18;


    /// <summary>
    /// Tests only the x and y of the position; z is ignored. All four bounds are strict, so a point
    /// exactly on an edge counts as outside. For a rect at (0,0) sized 26 by 18, (0, 5) and (26, 5)
    /// return false while (0.5, 5) returns true.
    /// </summary>
    public static bool CheckPropInRect(Vector3 position, RectInt rect)
    {
        return position.x > rect.x && position.x < rect.x + rect.width && position.y > rect.y && position.y < rect.y + rect.height;
    }

    /// <summary>
    /// Footprint of a room type in grid cells, x across and y up.
    /// </summary>
    public static Vector2Int GetSizeFromType(EGridRoomType type)
    {
        switch (type)
        {
            // A single cell is the unit that the other types double in one or both directions.
            case EGridRoomType.ONE: return new Vector2Int(1, 1);
            case EGridRoomType.TWO_H: return new Vector2Int(2, 1);
            case EGridRoomType.TWO_V: return new Vector2Int(1, 2);
            case EGridRoomType.FOUR: return new Vector2Int(2, 2);
        }

        // Any other type yields a zero footprint, which also makes GetTileSizeFromType return
        // (0,0).
        return new Vector2Int(0, 0);
    }

    /// <summary>
    /// Multiplies the cell footprint by the per-cell tile size; for FOUR, (2,2) times (26,18) gives
    /// (52,36).
    /// </summary>
    public static Vector2Int GetTileSizeFromType(EGridRoomType type)
    {
        var s = GetSizeFromType(type);
        return new Vector2Int(TileLengthX * s.x, TileLengthY * s.y);
    }

    /// <summary>
    /// Number of passages for a room type, which is the exclusive upper bound of the passage index
    /// accepted by the four passage lookups for that type.
    /// </summary>
    public static int GetPassageCount(EGridRoomType type)
    {
        switch (type)
        {
            // One passage per cell edge on the room's outline: a single cell has four, a two-cell
            // room six and a 2 by 2 room eight.
            case EGridRoomType.ONE: return 4;
            case EGridRoomType.TWO_H: return 6;
            case EGridRoomType.TWO_V: return 6;
            case EGridRoomType.FOUR: return 8;
        }

        // Unknown types report no passages.
        return 0;
    }

    /// <summary>
    /// Cell offset, from the room's origin cell, of the cell diagonally outside the given corner. x
    /// is -1 on the left and the footprint width on the right; y is -1 at the bottom and the
    /// footprint height at the top. For TWO_H the up-right corner is therefore (2, 1).
    /// </summary>
    public static Vector2Int GetEdgePosition(EGridRoomType type, ERoomCornerType cornerType)
    {
        switch (type)
        {
            case EGridRoomType.ONE:
                {
                    switch (cornerType)
                    {
                        // A single cell's four diagonal neighbours.
                        case ERoomCornerType.UpLeft: return new Vector2Int(-1, 1);
                        case ERoomCornerType.UpRight: return new Vector2Int(1, 1);
                        case ERoomCornerType.DownLeft: return new Vector2Int(-1, -1);
                        case ERoomCornerType.DownRight: return new Vector2Int(1, -1);
                    }
                }
                // An unlisted corner leaves the inner switch and reaches the (0,0) fallback at the
                // end.
                break;

            case EGridRoomType.TWO_H:
                {
                    switch (cornerType)
                    {
                        // A two-wide room moves its right corners out to x 2.
                        case ERoomCornerType.UpLeft: return new Vector2Int(-1, 1);
                        case ERoomCornerType.UpRight: return new Vector2Int(2, 1);
                        case ERoomCornerType.DownLeft: return new Vector2Int(-1, -1);
                        case ERoomCornerType.DownRight: return new Vector2Int(2, -1);
                    }
                }
                break;

            case EGridRoomType.TWO_V:
                {
                    switch (cornerType)
                    {
                        // A tall room puts its top corners at y 2, one row above its second cell.
                        case ERoomCornerType.UpLeft: return new Vector2Int(-1, 2);
                        case ERoomCornerType.UpRight: return new Vector2Int(1, 2);
                        case ERoomCornerType.DownLeft: return new Vector2Int(-1, -1);
                        case ERoomCornerType.DownRight: return new Vector2Int(1, -1);
                    }
                }
                break;

            case EGridRoomType.FOUR:
                {
                    switch (cornerType)
                    {
                        // The square room pushes both right and top corners out by one extra cell.
                        case ERoomCornerType.UpLeft: return new Vector2Int(-1, 2);
                        case ERoomCornerType.UpRight: return new Vector2Int(2, 2);
                        case ERoomCornerType.DownLeft: return new Vector2Int(-1, -1);
                        case ERoomCornerType.DownRight: return new Vector2Int(2, -1);
                    }
                }
                break;
        }

        // Unknown types or corners return (0,0), which is the room's own origin cell rather than
        // an outside cell.
        return new Vector2Int(0, 0);
    }

    /// <summary>
    /// Cell offset, from the room's origin cell, of the neighbouring cell that passage passageIdx
    /// opens into. It is one step from the passage's own cell in the direction GetPassageDir
    /// reports. For example, FOUR passage 2 leaves the top-right cell (1,1) to the right, giving
    /// (2,1).
    /// </summary>
    public static Vector2Int GetConnectedPosition(EGridRoomType type, int passageIdx)
    {
        switch (type)
        {
            case EGridRoomType.ONE:
                {
                    switch (passageIdx)
                    {
                        // Single cell: indices 0 to 3 go up, right, down, left.
                        case 0: return new Vector2Int(0, 1);
                        case 1: return new Vector2Int(1, 0);
                        case 2: return new Vector2Int(0, -1);
                        case 3: return new Vector2Int(-1, 0);
                    }
                }
                break;

            case EGridRoomType.TWO_H:
                {
                    switch (passageIdx)
                    {
                        // Two wide: the top and bottom passages come in pairs in clockwise order.
                        // So 1 is above the right cell, 3 below the right cell and 4 below the
                        // left cell.
                        case 0: return new Vector2Int(0, 1);
                        case 1: return new Vector2Int(1, 1);
                        case 2: return new Vector2Int(2, 0);
                        case 3: return new Vector2Int(1, -1);
                        case 4: return new Vector2Int(0, -1);
                        case 5: return new Vector2Int(-1, 0);
                    }
                }
                break;

            case EGridRoomType.TWO_V:
                {
                    switch (passageIdx)
                    {
                        // Two tall: the side passages come in pairs. Indices 1 and 5 belong to the
                        // upper cell at y 1, and 2 and 4 to the lower cell at y 0.
                        case 0: return new Vector2Int(0, 2);
                        case 1: return new Vector2Int(1, 1);
                        case 2: return new Vector2Int(1, 0);
                        case 3: return new Vector2Int(0, -1);
                        case 4: return new Vector2Int(-1, 0);
                        case 5: return new Vector2Int(-1, 1);
                    }
                }
                break;

            case EGridRoomType.FOUR:
                {
                    switch (passageIdx)
                    {
                        // Square room: two passages per side, clockwise from the top-left, so each
                        // side first lists the cell nearest the previous side.
                        case 0: return new Vector2Int(0, 2);
                        case 1: return new Vector2Int(1, 2);
                        case 2: return new Vector2Int(2, 1);
                        case 3: return new Vector2Int(2, 0);
                        case 4: return new Vector2Int(1, -1);
                        case 5: return new Vector2Int(0, -1);
                        case 6: return new Vector2Int(-1, 0);
                        case 7: return new Vector2Int(-1, 1);
                    }
                }
                break;
        }

        // Unknown type or index gives (0,0), the origin cell itself.
        return new Vector2Int(0, 0);
    }

    /// <summary>
    /// Side a passage on the neighbouring room must face to meet one facing dir, which is the
    /// opposite side. It gives the same results as GetReverse.
    /// </summary>
    public static EGridRoomPassageDir GetConnectableDir(EGridRoomPassageDir dir)
    {
        switch (dir)
        {
            case EGridRoomPassageDir.Up: return EGridRoomPassageDir.Down;
            case EGridRoomPassageDir.Down: return EGridRoomPassageDir.Up;
            case EGridRoomPassageDir.Left: return EGridRoomPassageDir.Right;
            case EGridRoomPassageDir.Right: return EGridRoomPassageDir.Left;
        }

        // None and any unlisted direction map to None.
        return EGridRoomPassageDir.None;
    }


    /// <summary>
    /// Side of the room that passage passageIdx lies on. It uses the same index order as
    /// GetConnectedPosition and as the dir output of GetPassageTileIdx and GetDefaultPassageArea,
    /// so all four agree for every listed type and index.
    /// </summary>
    public static EGridRoomPassageDir GetPassageDir(EGridRoomType type, int passageIdx)
    {
        switch (type)
        {
            case EGridRoomType.ONE:
                {
                    switch (passageIdx)
                    {
                        // Single cell: one passage per side, clockwise from the top.
                        case 0: return EGridRoomPassageDir.Up;
                        case 1: return EGridRoomPassageDir.Right;
                        case 2: return EGridRoomPassageDir.Down;
                        case 3: return EGridRoomPassageDir.Left;
                    }
                }
                break;

            case EGridRoomType.TWO_H:
                {
                    switch (passageIdx)
                    {
                        // Indices 0 and 1 are the two top passages, left cell first.
                        case 0: return EGridRoomPassageDir.Up;
                        case 1: return EGridRoomPassageDir.Up;
                        case 2: return EGridRoomPassageDir.Right;
                        case 3: return EGridRoomPassageDir.Down;
                        case 4: return EGridRoomPassageDir.Down;
                        case 5: return EGridRoomPassageDir.Left;
                    }
                }
                break;

            case EGridRoomType.TWO_V:
                {
                    switch (passageIdx)
                    {
                        case 0: return EGridRoomPassageDir.Up;
                        case 1: return EGridRoomPassageDir.Right;
                        case 2: return EGridRoomPassageDir.Right;
                        case 3: return EGridRoomPassageDir.Down;
                        case 4: return EGridRoomPassageDir.Left;
                        case 5: return EGridRoomPassageDir.Left;
                    }
                }
                break;

            case EGridRoomType.FOUR:
                {
                    switch (passageIdx)
                    {
                        // Each side of the square room carries two passages, giving the pairs 0-1,
                        // 2-3, 4-5 and 6-7.
                        case 0: return EGridRoomPassageDir.Up;
                        case 1: return EGridRoomPassageDir.Up;
                        case 2: return EGridRoomPassageDir.Right;
                        case 3: return EGridRoomPassageDir.Right;
                        case 4: return EGridRoomPassageDir.Down;
                        case 5: return EGridRoomPassageDir.Down;
                        case 6: return EGridRoomPassageDir.Left;
                        case 7: return EGridRoomPassageDir.Left;
                    }
                }
                break;
        }

        // Out-of-range input returns None.
        return EGridRoomPassageDir.None;
    }


    /// <summary>
    /// Opposite side of a passage direction; None for anything else.
    /// </summary>
    public static EGridRoomPassageDir GetReverse(EGridRoomPassageDir dir)
    {
        switch (dir)
        {
            case EGridRoomPassageDir.Up: return EGridRoomPassageDir.Down;
            case EGridRoomPassageDir.Right: return EGridRoomPassageDir.Left;
            case EGridRoomPassageDir.Down: return EGridRoomPassageDir.Up;
            case EGridRoomPassageDir.Left: return EGridRoomPassageDir.Right;
        }

        return EGridRoomPassageDir.None;
    }

    /// <summary>
    /// Local tile coordinates of the six tiles forming passage idx, with dir set to the side it
    /// lies on. Each doorway is centred on its cell's edge. Columns 10 to 15 leave 10 tiles on each
    /// side of a 26-wide cell, and rows 6 to 11 leave 6 above and below in an 18-high cell. Every
    /// call builds a new array.
    /// </summary>
    public static Vector2Int[] GetPassageTileIdx(EGridRoomType type, int idx, out EGridRoomPassageDir dir)
    {
        // The tile size supplies the top row (s.y - 1) and the right column (s.x - 1): 17 and 25
        // for ONE, 35 and 51 for FOUR.
        var s = GetTileSizeFromType(type);

        switch (type)
        {
            case EGridRoomType.ONE:
                {
                    switch (idx)
                    {
                        // Top-row doorway, with tiles listed left to right.
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, s.y - 1),
                                new Vector2Int(11, s.y - 1),
                                new Vector2Int(12, s.y - 1),
                                new Vector2Int(13, s.y - 1),
                                new Vector2Int(14, s.y - 1),
                                new Vector2Int(15, s.y - 1),
                            };

                        // Right-column doorway, with tiles listed bottom to top.
                        case 1:
                            dir = EGridRoomPassageDir.Right;
                            return new Vector2Int[]
                            {
                                new Vector2Int(s.x - 1, 6),
                                new Vector2Int(s.x - 1, 7),
                                new Vector2Int(s.x - 1, 8),
                                new Vector2Int(s.x - 1, 9),
                                new Vector2Int(s.x - 1, 10),
                                new Vector2Int(s.x - 1, 11),
                            };

                        // The bottom doorway uses row 0, directly below the top one.
                        case 2:
                            dir = EGridRoomPassageDir.Down;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, 0),
                                new Vector2Int(11, 0),
                                new Vector2Int(12, 0),
                                new Vector2Int(13, 0),
                                new Vector2Int(14, 0),
                                new Vector2Int(15, 0),
                            };

                        // The left doorway uses column 0 and the same rows as the right one.
                        case 3:
                            dir = EGridRoomPassageDir.Left;
                            return new Vector2Int[]
                            {
                                new Vector2Int(0, 6),
                                new Vector2Int(0, 7),
                                new Vector2Int(0, 8),
                                new Vector2Int(0, 9),
                                new Vector2Int(0, 10),
                                new Vector2Int(0, 11),
                            };
                    }
                }
                break;

            case EGridRoomType.TWO_H:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, s.y - 1),
                                new Vector2Int(11, s.y - 1),
                                new Vector2Int(12, s.y - 1),
                                new Vector2Int(13, s.y - 1),
                                new Vector2Int(14, s.y - 1),
                                new Vector2Int(15, s.y - 1),
                            };

                        // Above the second cell: the first cell's columns shifted by TileLengthX,
                        // so 10 + 26 = 36.
                        case 1:
                            dir = EGridRoomPassageDir.Up;
                            return new Vector2Int[]
                            {
                                new Vector2Int(36, s.y - 1),
                                new Vector2Int(37, s.y - 1),
                                new Vector2Int(38, s.y - 1),
                                new Vector2Int(39, s.y - 1),
                                new Vector2Int(40, s.y - 1),
                                new Vector2Int(41, s.y - 1),
                            };

                        case 2:
                            dir = EGridRoomPassageDir.Right;
                            return new Vector2Int[]
                            {
                                new Vector2Int(s.x - 1, 6),
                                new Vector2Int(s.x - 1, 7),
                                new Vector2Int(s.x - 1, 8),
                                new Vector2Int(s.x - 1, 9),
                                new Vector2Int(s.x - 1, 10),
                                new Vector2Int(s.x - 1, 11),
                            };

                        // Index 3 is the bottom doorway under the right cell. It comes before the
                        // left-cell one at index 4 to keep the clockwise order.
                        case 3:
                            dir = EGridRoomPassageDir.Down;
                            return new Vector2Int[]
                            {
                                new Vector2Int(36, 0),
                                new Vector2Int(37, 0),
                                new Vector2Int(38, 0),
                                new Vector2Int(39, 0),
                                new Vector2Int(40, 0),
                                new Vector2Int(41, 0),
                            };

                        case 4:
                            dir = EGridRoomPassageDir.Down;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, 0),
                                new Vector2Int(11, 0),
                                new Vector2Int(12, 0),
                                new Vector2Int(13, 0),
                                new Vector2Int(14, 0),
                                new Vector2Int(15, 0),
                            };

                        // The left wall of a two-wide room has only the single-cell doorway, since
                        // the room is one cell tall.
                        case 5:
                            dir = EGridRoomPassageDir.Left;
                            return new Vector2Int[]
                            {
                                new Vector2Int(0, 6),
                                new Vector2Int(0, 7),
                                new Vector2Int(0, 8),
                                new Vector2Int(0, 9),
                                new Vector2Int(0, 10),
                                new Vector2Int(0, 11),
                            };
                    }
                }
                break;

            case EGridRoomType.TWO_V:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, s.y - 1),
                                new Vector2Int(11, s.y - 1),
                                new Vector2Int(12, s.y - 1),
                                new Vector2Int(13, s.y - 1),
                                new Vector2Int(14, s.y - 1),
                                new Vector2Int(15, s.y - 1),
                            };

                        // Upper cell of a tall room: rows 24 to 29 are rows 6 to 11 plus
                        // TileLengthY. The third entry evaluates to 26, continuing the run.
                        case 1:
                            dir = EGridRoomPassageDir.Right;
                            return new Vector2Int[]
                            {
                                new Vector2Int(s.x - 1, 24),
                                new Vector2Int(s.x - 1, 25),
                                new Vector2Int(s.x - 1, TileLengthX),
                                new Vector2Int(s.x - 1, 27),
                                new Vector2Int(s.x - 1, 28),
                                new Vector2Int(s.x - 1, 29),
                            };

                        case 2:
                            dir = EGridRoomPassageDir.Right;
                            return new Vector2Int[]
                            {
                                new Vector2Int(s.x - 1, 6),
                                new Vector2Int(s.x - 1, 7),
                                new Vector2Int(s.x - 1, 8),
                                new Vector2Int(s.x - 1, 9),
                                new Vector2Int(s.x - 1, 10),
                                new Vector2Int(s.x - 1, 11),
                            };

                        // The bottom doorway belongs to the lower cell, so it keeps columns 10 to
                        // 15 at row 0.
                        case 3:
                            dir = EGridRoomPassageDir.Down;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, 0),
                                new Vector2Int(11, 0),
                                new Vector2Int(12, 0),
                                new Vector2Int(13, 0),
                                new Vector2Int(14, 0),
                                new Vector2Int(15, 0),
                            };

                        case 4:
                            dir = EGridRoomPassageDir.Left;
                            return new Vector2Int[]
                            {
                                new Vector2Int(0, 6),
                                new Vector2Int(0, 7),
                                new Vector2Int(0, 8),
                                new Vector2Int(0, 9),
                                new Vector2Int(0, 10),
                                new Vector2Int(0, 11),
                            };

                        case 5:
                            dir = EGridRoomPassageDir.Left;
                            return new Vector2Int[]
                            {
                                new Vector2Int(0, 24),
                                new Vector2Int(0, 25),
                                new Vector2Int(0, TileLengthX),
                                new Vector2Int(0, 27),
                                new Vector2Int(0, 28),
                                new Vector2Int(0, 29),
                            };
                    }
                }
                break;

            // The square room combines both shifts: the second column at x 36 to 41 and the upper
            // row at y 24 to 29. With s = (52, 36), the top row is 35 and the right column is 51.
            case EGridRoomType.FOUR:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, s.y - 1),
                                new Vector2Int(11, s.y - 1),
                                new Vector2Int(12, s.y - 1),
                                new Vector2Int(13, s.y - 1),
                                new Vector2Int(14, s.y - 1),
                                new Vector2Int(15, s.y - 1),
                            };

                        case 1:
                            dir = EGridRoomPassageDir.Up;
                            return new Vector2Int[]
                            {
                                new Vector2Int(36, s.y - 1),
                                new Vector2Int(37, s.y - 1),
                                new Vector2Int(38, s.y - 1),
                                new Vector2Int(39, s.y - 1),
                                new Vector2Int(40, s.y - 1),
                                new Vector2Int(41, s.y - 1),
                            };

                        // The upper right doorway comes first because the clockwise order reaches
                        // the right side from the top.
                        case 2:
                            dir = EGridRoomPassageDir.Right;
                            return new Vector2Int[]
                            {
                                new Vector2Int(s.x - 1, 24),
                                new Vector2Int(s.x - 1, 25),
                                new Vector2Int(s.x - 1, TileLengthX),
                                new Vector2Int(s.x - 1, 27),
                                new Vector2Int(s.x - 1, 28),
                                new Vector2Int(s.x - 1, 29),
                            };

                        case 3:
                            dir = EGridRoomPassageDir.Right;
                            return new Vector2Int[]
                            {
                                new Vector2Int(s.x - 1, 6),
                                new Vector2Int(s.x - 1, 7),
                                new Vector2Int(s.x - 1, 8),
                                new Vector2Int(s.x - 1, 9),
                                new Vector2Int(s.x - 1, 10),
                                new Vector2Int(s.x - 1, 11),
                            };

                        // The bottom side starts under the right cell, again following the
                        // clockwise order.
                        case 4:
                            dir = EGridRoomPassageDir.Down;
                            return new Vector2Int[]
                            {
                                new Vector2Int(36, 0),
                                new Vector2Int(37, 0),
                                new Vector2Int(38, 0),
                                new Vector2Int(39, 0),
                                new Vector2Int(40, 0),
                                new Vector2Int(41, 0),
                            };

                        // Index 5 is the bottom doorway under the left cell.
                        case 5:
                            dir = EGridRoomPassageDir.Down;
                            return new Vector2Int[]
                            {
                                new Vector2Int(10, 0),
                                new Vector2Int(11, 0),
                                new Vector2Int(12, 0),
                                new Vector2Int(13, 0),
                                new Vector2Int(14, 0),
                                new Vector2Int(15, 0),
                            };

                        case 6:
                            dir = EGridRoomPassageDir.Left;
                            return new Vector2Int[]
                            {
                                new Vector2Int(0, 6),
                                new Vector2Int(0, 7),
                                new Vector2Int(0, 8),
                                new Vector2Int(0, 9),
                                new Vector2Int(0, 10),
                                new Vector2Int(0, 11),
                            };

                        case 7:
                            dir = EGridRoomPassageDir.Left;
                            return new Vector2Int[]
                            {
                                new Vector2Int(0, 24),
                                new Vector2Int(0, 25),
                                new Vector2Int(0, TileLengthX),
                                new Vector2Int(0, 27),
                                new Vector2Int(0, 28),
                                new Vector2Int(0, 29),
                            };
                    }
                }
                break;
        }

        // For an unknown type or index, dir is still assigned, as C# requires for out parameters.
        // The result is null, so callers must check it before iterating.
        dir = EGridRoomPassageDir.None;

        return null;
    }

    /// <summary>
    /// The same doorways as GetPassageTileIdx, expressed as a rectangle in local tile coordinates.
    /// Top and bottom passages are 6 wide by 1 high; left and right ones are 1 wide by 6 high. For
    /// ONE index 1 this is RectInt(25, 6, 1, 6), covering exactly the tiles (25,6) to (25,11) that
    /// GetPassageTileIdx lists. Keep the two methods in step when editing either.
    /// </summary>
    public static RectInt GetDefaultPassageArea(EGridRoomType type, int idx, out EGridRoomPassageDir dir)
    {
        // s supplies the far row and column, as in GetPassageTileIdx.
        var s = GetTileSizeFromType(type);

        switch (type)
        {
            case EGridRoomType.ONE:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            // An x of 10 with width 6 spans columns 10 to 15 on the top row.
                            return new RectInt(10, s.y - 1, 6, 1);

                        case 1:
                            dir = EGridRoomPassageDir.Right;
                            // A y of 6 with height 6 spans rows 6 to 11 in the right column.
                            return new RectInt(s.x - 1, 6, 1, 6);

                        case 2:
                            dir = EGridRoomPassageDir.Down;
                            return new RectInt(10, 0, 6, 1);

                        case 3:
                            dir = EGridRoomPassageDir.Left;
                            return new RectInt(0, 6, 1, 6);
                    }
                }
                break;

            case EGridRoomType.TWO_H:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new RectInt(10, s.y - 1, 6, 1);

                        case 1:
                            dir = EGridRoomPassageDir.Up;
                            // The second top doorway starts one cell width further right, at 36.
                            return new RectInt(36, s.y - 1, 6, 1);

                        case 2:
                            dir = EGridRoomPassageDir.Right;
                            return new RectInt(s.x - 1, 6, 1, 6);

                        case 3:
                            dir = EGridRoomPassageDir.Down;
                            return new RectInt(36, 0, 6, 1);

                        case 4:
                            dir = EGridRoomPassageDir.Down;
                            return new RectInt(10, 0, 6, 1);

                        case 5:
                            dir = EGridRoomPassageDir.Left;
                            return new RectInt(0, 6, 1, 6);
                    }
                }
                break;

            case EGridRoomType.TWO_V:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new RectInt(10, s.y - 1, 6, 1);

                        case 1:
                            dir = EGridRoomPassageDir.Right;
                            // Upper-cell passages start at y 24, one cell height above the lower
                            // ones at 6.
                            return new RectInt(s.x - 1, 24, 1, 6);

                        case 2:
                            dir = EGridRoomPassageDir.Right;
                            return new RectInt(s.x - 1, 6, 1, 6);

                        case 3:
                            dir = EGridRoomPassageDir.Down;
                            return new RectInt(10, 0, 6, 1);

                        case 4:
                            dir = EGridRoomPassageDir.Left;
                            return new RectInt(0, 6, 1, 6);

                        case 5:
                            dir = EGridRoomPassageDir.Left;
                            return new RectInt(0, 24, 1, 6);
                    }
                }
                break;

            case EGridRoomType.FOUR:
                {
                    switch (idx)
                    {
                        case 0:
                            dir = EGridRoomPassageDir.Up;
                            return new RectInt(10, s.y - 1, 6, 1);

                        case 1:
                            dir = EGridRoomPassageDir.Up;
                            return new RectInt(36, s.y - 1, 6, 1);

                        case 2:
                            dir = EGridRoomPassageDir.Right;
                            return new RectInt(s.x - 1, 24, 1, 6);

                        case 3:
                            dir = EGridRoomPassageDir.Right;
                            return new RectInt(s.x - 1, 6, 1, 6);

                        case 4:
                            dir = EGridRoomPassageDir.Down;
                            return new RectInt(36, 0, 6, 1);

                        case 5:
                            dir = EGridRoomPassageDir.Down;
                            return new RectInt(10, 0, 6, 1);

                        case 6:
                            dir = EGridRoomPassageDir.Left;
                            return new RectInt(0, 6, 1, 6);

                        case 7:
                            dir = EGridRoomPassageDir.Left;
                            return new RectInt(0, 24, 1, 6);
                    }
                }
                break;
        }

        // An unknown type or index gives None and an empty rect at the origin.
        dir = EGridRoomPassageDir.None;

        return new RectInt();
    }
}
