using UnityEngine;
using UnityEngine.UI;
using SingletonEventSolution;

/// <summary>
/// Holds no members; all behaviour comes from UIBase.
/// </summary>
public class UI_CurRoomInfo : UIBase
{

}
