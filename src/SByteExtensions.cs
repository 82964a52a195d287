/// <summary>
/// Treats positive sbyte values as true, zero and negatives as false.
/// </summary>
public static class SByteExtensions
{
    public static bool IsTrue(this sbyte value)
    {
        return value > 0;
    }

    public static bool IsFalse(this sbyte value)
    {
        return value <= 0;
    }
}
