/// <summary>
/// Panel shown over the HUD while a boss enters or dies (its intro and death scenes): the boss
/// spawner and the events open and close it around those scenes.
/// </summary>
public class UI_BossPanel : UIBase
{
}
