/// <summary>
/// Panel of the mystic pot. While it is open the character panel puts the inventory beside it.
/// </summary>
public class UI_MysticPotPanel : UIBase
{
}
