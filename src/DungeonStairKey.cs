/*
 * Holds only an unlock id string, which defaults to NONE.
 */
using UnityEngine;

public class DungeonStairKey : MonoBehaviour
{
    public string unlockId = "NONE";
}
