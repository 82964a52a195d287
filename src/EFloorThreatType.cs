/*
 * Floor threat kinds: Unknown at 0, then Peace through Boss, then QliphothScenario.
 */
using UnityEngine;

public enum EFloorThreatType
{
    Unknown =0,
    Peace,
    UnknownBattle,
    Battle,
    HardBattle,
    MiniBoss,
    Boss,
    QliphothScenario,
}
