/// <summary>
/// Upper-case ids of custom stats, ready for the unit's GetCustomStatUnsafe lookups.
/// </summary>
public static class CustomStat
{
    public const string KATANAGHOSTCOUNTER = "KATANAGHOSTCOUNTER";
    public const string FIXEDDASH = "FIXEDDASH";
    public const string DASHCOUNT = "DASHCOUNT";
}
