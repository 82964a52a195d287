/*
 * Minimap type with no members of its own; it inherits all behaviour from UI_Map.
 */
using UnityEngine;
using TMPro;

public class UI_ProceduralFloorMinimap : UI_Map
{
}
