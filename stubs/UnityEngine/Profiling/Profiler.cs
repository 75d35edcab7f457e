// Stand-in for UnityEngine.Profiling's Profiler: samples are ignored, memory figures come from the .NET GC.
using System;

namespace UnityEngine.Profiling
{
    /// <summary>
    /// The figures cover only the managed heap, while Unity's totals also count native engine
    /// memory.
    /// </summary>
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }

        public static long GetMonoHeapSizeLong()
        {
            return GC.GetGCMemoryInfo().HeapSizeBytes;
        }

        public static long GetMonoUsedSizeLong()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetTotalAllocatedMemoryLong()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetTotalReservedMemoryLong()
        {
            return Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false));
        }

        public static long GetTotalUnusedReservedMemoryLong()
        {
            return GetTotalReservedMemoryLong() - GC.GetTotalMemory(false);
        }
    }
}
