// Stand-in for the Unity engine (UnityEngine.Tilemaps): tile assets, and a Tilemap that keeps a tile per cell;
// nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public sealed class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();

        /// <summary>Puts the tile in the cell; null empties the cell.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                m_Tiles.Remove(position);
            }
            else
            {
                m_Tiles[position] = tile;
            }
        }

        public TileBase GetTile(Vector3Int position)
        {
            return m_Tiles.TryGetValue(position, out TileBase tile) && tile != null ? tile : null;
        }

        public void ClearAllTiles()
        {
            m_Tiles.Clear();
        }

        /// <summary>Redraws the tiles; nothing is drawn here.</summary>
        public void RefreshAllTiles() { }
    }
}
