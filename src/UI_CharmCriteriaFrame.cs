using UnityEngine;

/// <summary>
/// Frame over an inventory cell that a charm's placement criteria point at (one per cell, kept
/// by the character panel with the cell's other frames).
/// </summary>
public class UI_CharmCriteriaFrame : MonoBehaviour
{
}
