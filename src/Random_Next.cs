// Float and int ranges from a seeded System.Random.
public static class Random_Next
{
    public static float NextFloat(this System.Random random, float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }

    // An int in [min, max).
    public static int NextInt(this System.Random random, int min, int max)
    {
        return random.Next(min, max);
    }
}
