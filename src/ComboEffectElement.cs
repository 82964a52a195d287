/// <summary>
/// One line of a combo effect's tooltip: the combo count at which the effect turns on and the
/// effect's text.
/// </summary>
public class ComboEffectElement
{
    public int comboCount;
    public string effectName;
}
