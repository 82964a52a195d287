public static class TreeShopItemDatabase
{
}
