/// <summary>
/// How rare a miracle is; None marks one that is never offered (nor listed in the journal).
/// </summary>
public enum MiracleTier
{
    None = 0,
    Common,
}
