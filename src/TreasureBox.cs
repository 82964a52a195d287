/*
 * Interactable with no members of its own, acting exactly as its base class.
 */
using UnityEngine;

public class TreasureBox : Interactable
{
}
