public static class PassiveDatabase
{
}
