/*
 * Save data scopes: Current at 0, or CurrentRun.
 */
using UnityEngine;

public enum SaveDataType
{
    Current = 0,
    CurrentRun,
}
