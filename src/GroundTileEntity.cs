using FMODUnity;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Settings of a ground tile: whether it is ordinary ground, a pit or water (bodies fall in, the
/// HUD map draws it as water) and the splash of a body falling into it.
/// </summary>
[CreateAssetMenu(fileName = "New Ground Tile", menuName = "Tile/Ground Tile")]
public class GroundTileEntity : ScriptableObject
{
    public enum Type
    {
        Ground,
        Pit,
        Water,
    }

    public int id;
    public TileBase tile;
    public Type type = Type.Ground;

    [Header("Pit Fall")]
    public GameObject pitFallPlopFxPrefab;
    public EventReference pitFallPlopSoundEvent;
}
