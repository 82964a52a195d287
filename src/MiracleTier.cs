public enum MiracleTier
{
    None,
}
