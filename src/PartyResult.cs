public static class PartyResult
{
}
