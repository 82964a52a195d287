using Newtonsoft.Json.Linq;
using UnityEngine;
using Mirror;
using Pathfinding;
using Pathfinding.RVO;
using Pathfinding.Util;


public partial class Unit_Healer : UnitAvatar
{
}
