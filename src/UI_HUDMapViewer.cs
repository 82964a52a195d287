/*
 * Areas and markers are tracked in two dictionaries: one keyed by the map data (one RawImage each)
 * and one keyed by the character's Transform (one marker each). AddRoom and RemoveRoom create or
 * destroy images under mapContent, falling back to the viewer's own rect, then re-evaluate
 * visibility. Every frame, LateUpdate moves each live marker to its character's scaled world
 * position, then shifts the contents by the negated scaled player position, so areas and markers
 * stay aligned under one scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Minimap on the HUD: draws the areas the floors hand it (each area's texture over its world
/// rectangle, one texel per tile) and a marker over each character added, centred on the local
/// player. It is visible while it has areas and the world map has not hidden it.
/// </summary>
public class UI_HUDMapViewer : UIBase
{
    [Header("Minimap")]
    public RectTransform mapContent;
    public RectTransform characterContent;

    /// <summary>
    /// Minimap pixels per world unit (per tile).
    /// </summary>
    public float pixelsPerUnit = 1f;

    /// <summary>
    /// Keyed by the data itself, so removal finds the exact image to destroy.
    /// </summary>
    private readonly Dictionary<HUDMapData, RawImage> rooms = new Dictionary<HUDMapData, RawImage>();

    /// <summary>
    /// A destroyed Transform stays a key until a later RemoveCharacter call sweeps it out.
    /// </summary>
    private readonly Dictionary<Transform, UI_HUDMapCharacter> characters = new Dictionary<Transform, UI_HUDMapCharacter>();

    private bool hidden;

    public bool IsVisible => !hidden && rooms.Count > 0;

    public void AddRoom(IEnumerable<HUDMapData> maps)
    {
        foreach (HUDMapData map in maps)
        {
            // Null entries and data already shown are skipped, so overlapping calls create no
            // duplicate images.
            if (map == null || rooms.ContainsKey(map))
                continue;

            GameObject go = new GameObject("HUDMap : " + map.name, typeof(RectTransform));
            go.transform.SetParent(mapContent ? mapContent : rectTransform, false);

            RawImage image = go.AddComponent<RawImage>();
            image.texture = map.sprite;

            RectTransform rt = image.rectTransform;
            // A centre anchor with a bottom-left pivot makes anchoredPosition the scaled world
            // corner: bottomLeft (-10, 4) and topRight (6, 12) at pixelsPerUnit 2 give position
            // (-20, 8) and size (32, 16).
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = Vector2.zero;
            rt.anchoredPosition = map.bottomLeft * pixelsPerUnit;
            rt.sizeDelta = (map.topRight - map.bottomLeft) * pixelsPerUnit;

            rooms.Add(map, image);
        }

        // Refreshed once after the loop; the first area added turns the contents on.
        RefreshVisible();
    }

    public void RemoveRoom(IEnumerable<HUDMapData> maps)
    {
        foreach (HUDMapData map in maps)
        {
            if (map != null && rooms.TryGetValue(map, out RawImage image))
            {
                // The image may already be gone with its parent; the entry is dropped either way.
                if (image)
                    Destroy(image.gameObject);

                rooms.Remove(map);
            }
        }

        RefreshVisible();
    }

    public void AddCharacter(Transform character, UI_HUDMapCharacter prefab)
    {
        // A null character or prefab, or a character already tracked, makes this a no-op.
        if (!character || !prefab || characters.ContainsKey(character))
            return;

        // Parent falls back from characterContent to mapContent to the viewer itself.
        UI_HUDMapCharacter marker = Instantiate(prefab, characterContent ? characterContent : (mapContent ? mapContent : rectTransform));
        characters.Add(character, marker);
        // Placed at once so the marker does not sit at the prefab's position until the next
        // LateUpdate.
        PlaceCharacter(character, marker);
    }

    public void RemoveCharacter(Transform character)
    {
        if (character && characters.TryGetValue(character, out UI_HUDMapCharacter marker))
        {
            if (marker)
                Destroy(marker.gameObject);

            characters.Remove(character);
        }

        // Characters destroyed without removing themselves are dropped too.
        List<Transform> gone = null;
        // Dead keys are collected first, because a Dictionary cannot change while it is
        // enumerated.
        foreach (Transform t in characters.Keys)
        {
            if (!t)
                (gone ??= new List<Transform>()).Add(t);
        }

        if (gone != null)
        {
            foreach (Transform t in gone)
            {
                if (characters[t])
                    Destroy(characters[t].gameObject);
                characters.Remove(t);
            }
        }
    }

    public void HideMinimap()
    {
        hidden = true;
        RefreshVisible();
    }

    public void ShowMinimap()
    {
        hidden = false;
        RefreshVisible();
    }

    private void RefreshVisible()
    {
        // Both contents follow one flag: shown only when not hidden and at least one area is
        // present.
        if (mapContent)
            mapContent.gameObject.SetActive(IsVisible);

        if (characterContent)
            characterContent.gameObject.SetActive(IsVisible);
    }

    private void LateUpdate()
    {
        foreach (KeyValuePair<Transform, UI_HUDMapCharacter> pair in characters)
        {
            if (pair.Key && pair.Value)
                PlaceCharacter(pair.Key, pair.Value);
        }

        // The map scrolls so the local player stays in the middle.
        GameObject player = UIManager.Instance ? UIManager.Instance.ConnectedPlayerObject : null;
        if (player)
        {
            // A player at (5, -3) with pixelsPerUnit 2 gives offset (-10, 6), which brings the
            // player's marker at (10, -6) onto the content origin.
            Vector2 offset = -(Vector2)player.transform.position * pixelsPerUnit;

            if (mapContent)
                mapContent.anchoredPosition = offset;

            // When both fields point to one RectTransform, it is moved only once.
            if (characterContent && characterContent != mapContent)
                characterContent.anchoredPosition = offset;
        }
    }

    private void PlaceCharacter(Transform character, UI_HUDMapCharacter marker)
    {
        RectTransform rt = marker.rectTransform;
        // Uses the same scale as the area images, so markers line up with their textures.
        if (rt)
            rt.anchoredPosition = (Vector2)character.position * pixelsPerUnit;
    }
}
