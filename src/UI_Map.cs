using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map of one floor in the map panel. Floors fill its content with room icons placed by
/// their world rectangles (<see cref="RoomIcon.SetRect"/>); an icon is shown once the area it
/// stands for is revealed (<see cref="FloorGenerator.revealedAreas"/>).
/// </summary>
public class UI_Map : UIBase
{
    /// <summary>
    /// Base of the room and passage icons of a map: placed over their world rectangle, they keep
    /// the point a map teleport lands on and the keys of the revealed areas that show them.
    /// </summary>
    public abstract class RoomIcon : UIBase
    {
        protected readonly List<Vector2> revealKeys = new List<Vector2>();

        /// <summary>
        /// The world rectangle the icon covers.
        /// </summary>
        public Rect WorldRect { get; private set; }

        /// <summary>
        /// The world point a teleport through this icon lands on.
        /// </summary>
        public Vector2 TeleportPoint { get; private set; }

        /// <summary>
        /// Places the icon over the world rectangle min..max of the map.
        /// </summary>
        public void SetRect(UI_Map map, Vector2 teleportPoint, Vector2 min, Vector2 max)
        {
            TeleportPoint = teleportPoint;
            WorldRect = new Rect(min, max - min);

            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.zero;
            rectTransform.pivot = Vector2.zero;
            rectTransform.anchoredPosition = map.WorldToMap(min);
            rectTransform.sizeDelta = (max - min) * map.unitSize;
        }

        /// <summary>
        /// True when one of the icon's areas is revealed.
        /// </summary>
        public virtual bool IsRevealed(IReadOnlyDictionary<Vector2, bool> revealedAreas)
        {
            foreach (Vector2 key in revealKeys)
            {
                if (revealedAreas.TryGetValue(key, out bool revealed) && revealed)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Map units (pixels) per world unit.
    /// </summary>
    public float unitSize = 4f;

    /// <summary>
    /// Where the icons of the map are placed; its origin is the world origin.
    /// </summary>
    public RectTransform contentsChild;

    /// <summary>
    /// Whether the map panel shows the player's position on this map.
    /// </summary>
    public bool showPlayerCursor = true;

    private readonly List<RoomIcon> rooms = new List<RoomIcon>();

    /// <summary>
    /// The world rectangle covered by the rooms, valid when HasBounds.
    /// </summary>
    public Rect WorldBounds { get; private set; }

    public bool HasBounds => rooms.Count > 0;

    protected override void Awake()
    {
        base.Awake();

        if (!contentsChild)
        {
            GameObject go = new GameObject("Contents", typeof(RectTransform));
            contentsChild = (RectTransform)go.transform;
            contentsChild.SetParent(transform, false);
            contentsChild.anchorMin = new Vector2(0.5f, 0.5f);
            contentsChild.anchorMax = new Vector2(0.5f, 0.5f);
            // A zero-sized content puts its corner, where the icons are anchored, on the origin.
            contentsChild.sizeDelta = Vector2.zero;
        }
    }

    /// <summary>
    /// Adds a room icon placed with <see cref="RoomIcon.SetRect"/>.
    /// </summary>
    public void AddRoom(RoomIcon room)
    {
        if (!room)
            return;

        Rect r = room.WorldRect;
        if (rooms.Count > 0)
        {
            float xMin = Mathf.Min(WorldBounds.xMin, r.xMin), yMin = Mathf.Min(WorldBounds.yMin, r.yMin);
            float xMax = Mathf.Max(WorldBounds.xMax, r.xMax), yMax = Mathf.Max(WorldBounds.yMax, r.yMax);
            r = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        WorldBounds = r;
        rooms.Add(room);
    }

    /// <summary>
    /// Position in the content of a world point.
    /// </summary>
    public Vector2 WorldToMap(Vector2 world)
    {
        return world * unitSize;
    }

    /// <summary>
    /// True when a world point lies on the rooms of this map (always true for a map without rooms).
    /// </summary>
    public bool Contains(Vector2 world)
    {
        return !HasBounds || WorldBounds.Contains(world);
    }

    /// <summary>
    /// Shows the icons of the revealed areas and hides the others.
    /// </summary>
    public void Refresh(IReadOnlyDictionary<Vector2, bool> revealedAreas)
    {
        foreach (RoomIcon room in rooms)
        {
            if (room)
                room.gameObject.SetActive(revealedAreas != null && room.IsRevealed(revealedAreas));
        }
    }

    /// <summary>
    /// Moves the content so the world point is at the middle of the map.
    /// </summary>
    public void Focus(Vector2 world)
    {
        contentsChild.anchoredPosition = -WorldToMap(world);
    }
}
