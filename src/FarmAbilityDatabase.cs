public static class FarmAbilityDatabase
{
}
