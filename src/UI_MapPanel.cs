using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The full map panel. Floors register their map under their guid (<see cref="AddMap"/>) and
/// <see cref="Show"/> shows the one of the player's floor, with its revealed rooms, the player's
/// position and the icons of the objects registered with <see cref="AddIcon"/>.
/// </summary>
public class UI_MapPanel : UIBase
{
    [Header("Map")]
    /// <summary>
    /// Where the maps are placed (this panel by default); icons and the cursor are drawn over them.
    /// </summary>
    public RectTransform mapParent;

    /// <summary>
    /// Marks the player's position on maps that show it.
    /// </summary>
    public RectTransform playerCursor;

    [Header("Icons")]
    /// <summary>
    /// The icon prefabs, found by their name (the element name handed to AddIcon).
    /// </summary>
    public List<UI_MinimapElement> iconPrefabs = new List<UI_MinimapElement>();

    private readonly Dictionary<string, UI_Map> maps = new Dictionary<string, UI_Map>();

    private readonly Dictionary<Transform, UI_MinimapElement> icons = new Dictionary<Transform, UI_MinimapElement>();

    private readonly List<Transform> removed = new List<Transform>();

    private RectTransform iconLayer;

    private string currentGuid = "";

    /// <summary>
    /// The map shown now, or null.
    /// </summary>
    public UI_Map CurrentMap { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        MakeIconLayer();
    }

    /// <summary>
    /// The icon layer over the maps, made once: floors hand in their maps and icons while the panel is still closed.
    /// </summary>
    private void MakeIconLayer()
    {
        if (iconLayer)
            return;

        if (!mapParent)
            mapParent = rectTransform;

        GameObject go = new GameObject("Icons", typeof(RectTransform));
        iconLayer = (RectTransform)go.transform;
        iconLayer.SetParent(mapParent, false);

        if (playerCursor)
            playerCursor.SetParent(iconLayer, false);
    }

    /// <summary>
    /// Registers the map of the floor with the guid, in place of an earlier one.
    /// </summary>
    public void AddMap(string guid, UI_Map map)
    {
        if (!map)
            return;

        MakeIconLayer();
        maps[guid] = map;
        map.transform.SetParent(mapParent, false);
        map.gameObject.SetActive(IsOpened && guid == currentGuid);
        iconLayer.SetAsLastSibling();

        if (guid == currentGuid)
            CurrentMap = map;
    }

    /// <summary>
    /// Shows the map of the floor with the guid (nothing when the floor has none).
    /// </summary>
    public void Show(string guid)
    {
        currentGuid = guid ?? "";
        CurrentMap = null;

        foreach (KeyValuePair<string, UI_Map> pair in maps)
        {
            if (!pair.Value)
                continue;

            bool current = pair.Key == currentGuid;
            pair.Value.gameObject.SetActive(current);
            if (current)
                CurrentMap = pair.Value;
        }

        if (CurrentMap)
        {
            // A designed map keeps its own layout; a generated one is centred on the player, or
            // on its rooms when the player is elsewhere.
            Vector2? player = PlayerPosition;
            if (CurrentMap.showPlayerCursor && player.HasValue && CurrentMap.Contains(player.Value))
                CurrentMap.Focus(player.Value);
            else if (CurrentMap.HasBounds)
                CurrentMap.Focus(CurrentMap.WorldBounds.center);

            defaultSelectable = CurrentMap.defaultSelectable;
            DoControlSelection(defaultSelectable);
        }

        Refresh();
    }

    /// <summary>
    /// Shows an icon (the prefab named elementName) at the target's position while it lives.
    /// </summary>
    public void AddIcon(Transform target, string elementName)
    {
        if (!target || icons.ContainsKey(target))
            return;

        UI_MinimapElement prefab = iconPrefabs.Find(p => p && p.name == elementName);
        if (!prefab)
        {
            Debug.LogWarning("No minimap icon named " + elementName);
            return;
        }

        MakeIconLayer();
        UI_MinimapElement icon = Instantiate(prefab, iconLayer);
        icon.gameObject.SetActive(false);
        icons.Add(target, icon);
    }

    public void RemoveIcon(Transform target)
    {
        if (target is null || !icons.TryGetValue(target, out UI_MinimapElement icon))
            return;

        icons.Remove(target);
        if (icon)
            Destroy(icon.gameObject);
    }

    /// <summary>
    /// Greys the target's icon out (used) or back.
    /// </summary>
    public void UseIcon(Transform target, bool used)
    {
        if (target && icons.TryGetValue(target, out UI_MinimapElement icon) && icon)
            icon.SetUsed(used);
    }

    private void LateUpdate()
    {
        Refresh();
    }

    private Vector2? PlayerPosition
    {
        get
        {
            PlayerAvatar player = GameCamera.Instance ? GameCamera.Instance.Observer : null;
            return player ? (Vector2)player.transform.position : null;
        }
    }

    /// <summary>
    /// Updates the revealed rooms, the player's cursor and the icons of the shown map.
    /// </summary>
    private void Refresh()
    {
        UI_Map map = CurrentMap;
        Vector2 offset = map ? map.contentsChild.anchoredPosition + map.rectTransform.anchoredPosition : Vector2.zero;

        if (map)
        {
            FloorGenerator floor = FloorGenerator.FindByGuid(currentGuid);
            map.Refresh(floor ? floor.revealedAreas : null);
        }

        if (playerCursor)
        {
            Vector2? player = PlayerPosition;
            bool show = map && map.showPlayerCursor && player.HasValue && map.Contains(player.Value);
            playerCursor.gameObject.SetActive(show);
            if (show)
                playerCursor.anchoredPosition = offset + map.WorldToMap(player.Value);
        }

        removed.Clear();
        foreach (KeyValuePair<Transform, UI_MinimapElement> pair in icons)
        {
            if (!pair.Key || !pair.Value)
            {
                removed.Add(pair.Key);
                continue;
            }

            Vector2 position = pair.Key.position;
            bool show = map && map.Contains(position);
            pair.Value.gameObject.SetActive(show);
            if (show)
                pair.Value.rectTransform.anchoredPosition = offset + map.WorldToMap(position);
        }

        foreach (Transform target in removed)
        {
            if (icons.TryGetValue(target, out UI_MinimapElement icon) && icon)
                Destroy(icon.gameObject);
            icons.Remove(target);
        }
    }
}
