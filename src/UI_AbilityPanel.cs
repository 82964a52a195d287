/// <summary>
/// Panel of the player's abilities; the stats panel combines its control with it when opened over it.
/// </summary>
public class UI_AbilityPanel : UIBase
{
}
