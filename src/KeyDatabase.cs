public static class KeyDatabase
{
}
