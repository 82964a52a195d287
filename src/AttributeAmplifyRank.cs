/// <summary>
/// Pairs an EMajorAttributeType with an integer tier increase for that attribute.
/// </summary>
public struct AttributeAmplifyRank
{
    public EMajorAttributeType related;
    public int increaseTier;
}
