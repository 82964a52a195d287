public static class UnitDatabase
{
}
