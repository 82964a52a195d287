public static class HardModeDatebase
{
}
