public static class Equipment
{
}
