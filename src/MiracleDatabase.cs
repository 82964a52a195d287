public static class MiracleDatabase
{
}
