/// <summary>
/// The dimension pocket, where items are kept over a lost run. Each item takes room by its
/// rarity: 1 for common, one more for each rarity above.
/// </summary>
public class UI_DimensionPocketPanel : UIBase
{
    public static int GetCapacity(EItemRarity rarity)
    {
        return (int)rarity + 1;
    }
}
