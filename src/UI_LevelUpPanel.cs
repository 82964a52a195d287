/// <summary>
/// Panel opened on a level up. The character and stats panels may be opened over it.
/// </summary>
public class UI_LevelUpPanel : UIBase
{
}
