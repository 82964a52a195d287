/*
 * Player marker for a grid minimap. Each LateUpdate maps the player's world position to a grid
 * cell, places the marker at that cell times gridSize and moves the map by the opposite offset.
 * Initialize must supply the player, map and grid size first.
 */
using UnityEngine;

public class UI_MinimapElement_Procedural_Player : UIBase
{
    private RectTransform miniMap;
    private Transform playerObject;
    private float gridSize;

    private void LateUpdate()
    {
        if (playerObject)
        {
            // Cells are 26 by 18 world units; for example, position (60, -5) falls in cell (2,
            // -1).
            var currentRoomPosition = new Vector2() { x = Mathf.FloorToInt(playerObject.position.x / 26f), y = Mathf.FloorToInt(playerObject.position.y / 18f)  };
            rectTransform.anchoredPosition = currentRoomPosition * gridSize;

            miniMap.anchoredPosition = -rectTransform.anchoredPosition;
        }
    }

    public void Initialize(float gridSize, Transform playerObject, RectTransform miniMap)
    {
        this.playerObject = playerObject;
        this.gridSize = gridSize;
        this.miniMap = miniMap;
    }
}
