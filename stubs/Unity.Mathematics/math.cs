// Stand-in for Unity.Mathematics: the math functions src/ calls.
namespace Unity.Mathematics
{
    public static class math
    {
        public static float floor(float x) => (float)System.Math.Floor(x);
    }
}
