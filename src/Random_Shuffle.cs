// Shuffles a list in place (Fisher-Yates), with the engine's random
// numbers or with a given generator.
using System.Collections.Generic;

public static class Random_Shuffle
{
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            Swap(list, i, UnityEngine.Random.Range(0, i + 1));
        }
    }

    public static void Shuffle<T>(System.Random random, IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            Swap(list, i, random.Next(i + 1));
        }
    }

    private static void Swap<T>(IList<T> pList, int pA, int pB)
    {
        T lItem = pList[pA];
        pList[pA] = pList[pB];
        pList[pB] = lItem;
    }
}
