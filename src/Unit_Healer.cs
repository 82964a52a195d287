using Newtonsoft.Json.Linq;
using UnityEngine;
using Mirror;
using Pathfinding;


public partial class Unit_Healer : UnitAvatar
{
}
