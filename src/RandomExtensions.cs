/*
 * Adds a float in [minimum, maximum) to System.Random by scaling NextDouble.
 */
using System;

public static class RandomExtensions
{
    public static float GetFloat(this Random random, float minimum, float maximum)
    {
        return (float)random.NextDouble() * (maximum - minimum) + minimum;
    }
}
