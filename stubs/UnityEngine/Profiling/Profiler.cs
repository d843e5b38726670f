// Stand-in for UnityEngine.Profiling.Profiler (Unity engine): reads the managed heap of this process.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoHeapSize()
        {
            return GC.GetTotalMemory(false);
        }
    }
}
