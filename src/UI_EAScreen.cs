/// <summary>
/// Early access notice shown at the title. "Never show again" keeps it closed for good.
/// </summary>
public class UI_EAScreen : UIBase
{
    public void NeverShowAgain()
    {
        if (OptionsBinding.Instance)
        {
            OptionsBinding.Instance.Options.SetBool("EA_NeverShowAgain", true);
            OptionsBinding.Instance.Save();
        }

        Close();
    }
}
