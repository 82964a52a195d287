/// <summary>
/// Keywords substituted into localized texts with Loc.Convert (written {KEYWORD} in the text).
/// </summary>
public static class LocalizationKeyDatabase
{
    /// <summary>The name of the item a message is about.</summary>
    public const string ITEMNAME = "ITEMNAME";
}
