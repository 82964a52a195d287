/// <summary>
/// Map icon of an area of a grid floor that is not known yet. Used only as a prefab type.
/// </summary>
public class UI_Map_EnhancedProceduralDungeonRoom_Unknown : UIBase
{
}
