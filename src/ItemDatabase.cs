public static class ItemDatabase
{
}
