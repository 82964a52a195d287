/// <summary>
/// Combo enable result: None at 0, or a new effect was enabled.
/// </summary>
public enum EComboEnableResult
{
    None = 0,

    Changed_NewEffectEnabled,
}
